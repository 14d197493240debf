/*
 * Prints the installed and current version numbers and stops when they match. Otherwise it prints
 * the changelog link and runs an installer whose success and failure callbacks print a message and
 * end the process with exit code 0 or 1.
 */
using System;

namespace FaceBOTUpdater
{
    public class Program
    {
        static void Main(string[] args)
        {
            Version installed = Version.GetInstalledVersion();
            Version current = Version.GetCurrentVersion();
            Console.WriteLine("Installed version: " + installed.Number);
            Console.WriteLine("Current version: " + current.Number);

            if (installed.Number == current.Number)
            {
                Console.WriteLine("FaceBOT is up to date.");
                return;
            }

            Console.WriteLine("Changelog: " + current.ChangelogUrl);
            new Installer(installed, current).Install(delegate (object result)
            {
                Console.WriteLine("FaceBOT " + current.Number + " was installed.");
                Environment.Exit(0);
            }, delegate (object result)
            {
                // The cast means the failure callback expects an Exception as its result.
                Console.WriteLine("Install failed: " + ((Exception)result).Message);
                Environment.Exit(1);
            });
        }
    }
}
