/*
 * Updates the program on a background thread. Install kills any running GUI process, stores the
 * two callbacks and starts downloadThread. That thread downloads the new version's zip into the
 * Personal folder, extracts it and copies extension-less files from the installed Release folder
 * into the new one. It then records the new version number and launches the new GUI. The success
 * callback gets null when every step completes, and any exception is passed to the error callback
 * instead; both run on the worker thread.
 */
using System;
using System.Threading;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Net;

namespace FaceBOTUpdater
{
    public class Installer
    {
        private Version installedVer;
        private Version toInstallVer;
        Thread downloadThread_Thread;

        Callback success, error;

        private string DOCS
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }

        void downloadThread()
        {
            try
            {
                // A random query value such as "?random=12345" makes each request URL differ, so a
                // cached copy of an older zip is less likely to be returned.
                string rnd = "?random=" + new Random().Next();

                WebClient web = new WebClient();

                Directory.CreateDirectory(toInstallVer.Path);

                // Download
                string zipPath = DOCS + "/fbotupdate.zip";
                web.DownloadFile(toInstallVer.ZipUrl + rnd, zipPath);

                // Extract
                var zip = ZipFile.OpenRead(zipPath);
                if (Directory.Exists(toInstallVer.Path))
                    Directory.Delete(toInstallVer.Path, true);
                zip.ExtractToDirectory(DOCS);

                // Copy Settings
                string nupath = DOCS + "/" + zip.Entries[0].FullName;
                foreach (var fi in Directory.GetFiles(installedVer.Path + "/Release"))
                {
                    // Files without an extension are carried over; File.Copy does not overwrite,
                    // so a name already present in the new Release folder throws and reaches the
                    // error callback.
                    if (String.IsNullOrEmpty(Path.GetExtension(fi)))
                        File.Copy(fi, nupath + "/Release/" + Path.GetFileName(fi));
                }

                // Cleanup
                zip.Dispose();
                File.Delete(zipPath);

                // The version file is written only after download, extraction and copying succeed,
                // so a failed run leaves the old number recorded.
                File.WriteAllText(Version.INSTALLED_VERSION_FILE, toInstallVer.Number);

                // Start
                var app = new Process();
                app.StartInfo.FileName = nupath + "/Release/FaceBOTGUI.exe";
                app.StartInfo.WorkingDirectory = nupath + "/Release";
                app.Start();

                success(null);
            } catch(Exception ex)
            {
                error(ex);
            }

            // Abort Thread Gracelessly
            try
            {
                downloadThread_Thread.Abort();
                downloadThread_Thread.Suspend();
                downloadThread_Thread.Interrupt();
                downloadThread_Thread = null;
            }
            catch
            {
            }
        }

        public void Install(Callback Success, Callback Error)
        {
            try
            {
                // A failure to start taskkill is swallowed so the install still goes ahead.
                Process.Start("taskkill", "/im FacebotGUI.exe /f");
            } catch { }

            success = Success;
            error = Error;
            downloadThread_Thread = new Thread(downloadThread);
            downloadThread_Thread.Start();
        }

        /// <summary>
        /// Installed supplies the folder whose settings are copied; ToInstall supplies the zip URL,
        /// target path and number to record.
        /// </summary>
        public Installer(Version Installed, Version ToInstall)
        {
            installedVer = Installed;
            toInstallVer = ToInstall;
        }
    }
}
