using System;
using System.IO;
using Microsoft.Win32;
using Xunit;
using ZALTADOR.General.Registry;

// The tests share the user's licence files, registry values and Validator's one licence manager.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Removes what the tests write: licence codes, licence.txt, the history, the revoked list and
    /// the update timestamp.
    /// </summary>
    public class MachineState : IDisposable
    {
        public static string Code(string userData)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(userData));
        }

        public MachineState()
        {
            Dispose();
        }

        public virtual void Dispose()
        {
            string config = ZALTADORRegistry.ConfigFilePath;
            foreach (string file in new[] { "licence.txt", "licenceHistory.dat", "lastUpdateCheck.txt", Path.Combine("logs", "invalidLicences.txt") })
                File.Delete(Path.Combine(config, file));
            foreach (string folder in new[] { Path.Combine(config, "logs"), config, Path.GetDirectoryName(config) })
                if (Directory.Exists(folder) && Directory.GetFileSystemEntries(folder).Length == 0)
                    Directory.Delete(folder);
            foreach (string key in new[] { @"ZALTADOR\Licence\ElreDor", @"ZALTADOR\Licence", "ZALTADOR" })
            {
                try { Registry.CurrentUser.DeleteSubKey(key, false); }
                catch (InvalidOperationException) { }
            }
        }
    }
}
