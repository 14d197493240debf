// Stand-in for the bot's GUI program, the product that the updater installs and starts.
// It only marks in its working directory that it was started, and exits.
using System.IO;

class FaceBOTGUI
{
    static void Main()
    {
        File.WriteAllText("started.txt", "started");
    }
}
