/*
 * Runs FaceBOTUpdater.exe under mono as a child process, with HOME set to a fresh temp folder and
 * FACEBOT_SERVER set to a local stub server, then checks its exit code and the files it leaves.
 * xUnit builds a new instance for each test, so each test starts its own server and folder, and
 * Dispose removes both.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace FaceBOTUpdater.Tests
{
    // Runs FaceBOTUpdater.exe as its users do, against stubs/serve 1.1, in a fresh home folder.
    public class UpdaterTests : IDisposable
    {
        const string SERVER = "http://127.0.0.1:8799";
        static readonly string BIN = AppDomain.CurrentDomain.BaseDirectory;
        readonly string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly Process server;

        public UpdaterTests()
        {
            Directory.CreateDirectory(home);
            // The path climbs from the build output to stubs/serve, and the port argument must
            // match SERVER.
            server = Process.Start(new ProcessStartInfo(BIN + "/../../../../../stubs/serve", "1.1 8799") { UseShellExecute = false });
            for (int i = 0; ; i++)
            {
                // Polls every 100 ms until the server answers. After 300 retries the filter turns
                // false, and the WebException fails the constructor.
                try { new WebClient().DownloadString(SERVER); break; }
                catch (WebException) when (i < 300) { Thread.Sleep(100); }
            }
        }

        public void Dispose()
        {
            server.Kill();
            Directory.Delete(home, true);
        }

        int Run(string installed)
        {
            // Sets the installed version the updater reads; the tests read the same file
            // afterwards to see whether it changed.
            File.WriteAllText(home + "/FACEBOT_VER.txt", installed);
            var start = new ProcessStartInfo("mono", BIN + "/FaceBOTUpdater.exe") { UseShellExecute = false };
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["FACEBOT_SERVER"] = SERVER;
            var updater = Process.Start(start);
            // Waits at most 60 seconds, so a hung updater fails the test instead of blocking it.
            Assert.True(updater.WaitForExit(60000), "the updater did not end");
            return updater.ExitCode;
        }

        [Fact]
        public void InstallsTheNewVersionWithTheSettingsAndStartsIt()
        {
            Directory.CreateDirectory(home + "/FaceBOT_1.0/Release");
            File.WriteAllText(home + "/FaceBOT_1.0/Release/settings", "token=abc");
            File.WriteAllText(home + "/FaceBOT_1.0/Release/old.dll", "");

            Assert.Equal(0, Run("1.0"));
            Assert.Equal("1.1", File.ReadAllText(home + "/FACEBOT_VER.txt"));
            Assert.Equal("token=abc", File.ReadAllText(home + "/FaceBOT_1.1/Release/settings"));
            Assert.False(File.Exists(home + "/FaceBOT_1.1/Release/old.dll"));
            Assert.False(File.Exists(home + "/fbotupdate.zip"));
            // started.txt may appear after the updater has exited, so this polls for up to about
            // 10 seconds.
            for (int i = 0; i < 100 && !File.Exists(home + "/FaceBOT_1.1/Release/started.txt"); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(home + "/FaceBOT_1.1/Release/started.txt"), "the new GUI was not started");
        }

        [Fact]
        public void InstallsOverWhatAnEarlierAttemptLeft()
        {
            Directory.CreateDirectory(home + "/FaceBOT_1.0/Release");
            Directory.CreateDirectory(home + "/FaceBOT_1.1/Release");
            // A leftover partial file in the target folder must not stop the install.
            File.WriteAllText(home + "/FaceBOT_1.1/Release/FaceBOTGUI.exe", "partial");

            Assert.Equal(0, Run("1.0"));
            Assert.Equal("1.1", File.ReadAllText(home + "/FACEBOT_VER.txt"));
        }

        [Fact]
        public void StopsWhenUpToDate()
        {
            Assert.Equal(0, Run("1.1"));
            Assert.False(Directory.Exists(home + "/FaceBOT_1.1"));
        }

        [Fact]
        public void ReportsAFailedInstall()
        {
            // Unlike the first test, no FaceBOT_1.0 folder exists here, and the test expects exit
            // code 1 with the version file unchanged.
            Assert.Equal(1, Run("1.0"));
            Assert.Equal("1.0", File.ReadAllText(home + "/FACEBOT_VER.txt"));
        }
    }
}
