// Stand-in for Update.exe, the installer, which is another program. It installs nothing: when
// started it records that it ran and which files wait in the Updates folder beside it, on its
// output and in Update.log beside it.
using System;
using System.IO;
using System.Linq;

namespace Update
{
    static class Program
    {
        static void Main()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string updates = Path.Combine(folder, "Updates");
            string[] files = Directory.Exists(updates) ? Directory.GetFiles(updates).Select(Path.GetFileName).ToArray() : new string[0];
            string line = DateTime.Now.ToString("s") + " Update.exe ran; files waiting in Updates: " + (files.Length > 0 ? string.Join(", ", files) : "none");
            Console.WriteLine(line);
            File.AppendAllText(Path.Combine(folder, "Update.log"), line + Environment.NewLine);
        }
    }
}
