/*
 * Describes a release by its version number and derives from it the zip, changelog and local
 * folder locations. The server base comes from the FACEBOT_SERVER environment variable when it is
 * set. The installed number is read from a text file in the Personal folder, while the current
 * number is downloaded from the server. Each static getter caches its first successful result for
 * the rest of the process.
 */
using System;
using System.Net;
using System.IO;

namespace FaceBOTUpdater
{
    public delegate void Callback(object result);
    public class Version
    {
        static Version Current;
        static Version Installed;

        static string SERVER
        {
            get
            {
                // Falls back to the default host when the variable is unset.
                return Environment.GetEnvironmentVariable("FACEBOT_SERVER") ?? "https://downloads.example";
            }
        }
        static string CURRENT_URL
        {
            get
            {
                return SERVER + "/version/master/VERSION/CURRENT.txt";
            }
        }
        public static string INSTALLED_VERSION_FILE
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/FACEBOT_VER.txt";
            }
        }

        public string Number;
        public string ZipUrl
        {
            get
            {
                // For example, Number "1.2" gives SERVER +
                // "/version/raw/master/VERSION/1.2/FaceBOT.zip".
                return SERVER + "/version/raw/master/VERSION/" + Number + "/FaceBOT.zip";
            }
        }
        public string ChangelogUrl
        {
            get
            {
                return "https://pages.example/version/VERSION/" + Number + "/CHANGELOG.HTML";
            }
        }
        public string Path
        {
            get
            {
                // For example, Number "1.2" gives the Personal folder + "/FaceBOT_1.2".
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/FaceBOT_" + Number;
            }
        }

        public Version() { }
        public Version(string number)
        {
            Number = number;
        }

        public static Version GetInstalledVersion()
        {
            if(Installed != null)
            {
                return Installed;
            }

            // The file text is used untrimmed; if reading throws, nothing is cached and the next
            // call tries again.
            Installed = new Version(File.ReadAllText(INSTALLED_VERSION_FILE));

            return Installed;
        }
        public static Version GetCurrentVersion()
        {
            if (Current != null)
            {
                return Current;
            }

            WebClient web = new WebClient();
            // Carriage returns and line feeds are removed so that "1.2\r\n" becomes "1.2" before
            // it is built into URLs and paths.
            Current = new Version(web.DownloadString(CURRENT_URL).Replace("\n", "").Replace("\r", ""));

            return Current;
        }
    }
}
