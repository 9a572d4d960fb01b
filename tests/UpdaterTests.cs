/*
 * Tests the update client against a local folder posing as the update server. Serve writes an
 * update.xml and the file it lists into that folder, then points the UpdateServer setting at the
 * folder's file URI. Each test checks, downloads and timestamps through an Updater. Dispose undoes
 * the setting change and removes both folders, and through the base class it also removes the
 * timestamp file.
 */
using System;
using System.IO;
using Xunit;
using ZALTADOR.General.Registry;
using ZALTADOR.General.Updater.Client;

namespace Tests
{
    public class UpdaterTests : MachineState
    {
        /// <summary>
        /// Field initializers run before the base constructor, so the Dispose it calls already sees
        /// these paths.
        /// </summary>
        readonly string server = Path.Combine(Path.GetTempPath(), "update-server-" + Guid.NewGuid());
        readonly string updates = Path.Combine(ZALTADORRegistry.AppPath, "Updates");

        Updater Serve(string version)
        {
            Directory.CreateDirectory(server);
            File.WriteAllText(Path.Combine(server, "update.xml"), "<Update><Version>" + version + "</Version><File>notes.txt</File></Update>");
            File.WriteAllText(Path.Combine(server, "notes.txt"), "notes");
            UpdateChecker.Properties.Settings.Default["UpdateServer"] = new Uri(server + "/").AbsoluteUri;
            return new Updater();
        }

        public override void Dispose()
        {
            // Reload drops the server address the tests assigned in memory.
            UpdateChecker.Properties.Settings.Default.Reload();
            if (Directory.Exists(server))
                Directory.Delete(server, true);
            if (Directory.Exists(updates))
                Directory.Delete(updates, true);
            base.Dispose();
        }

        [Fact]
        public void NewerVersionIsFoundAndDownloaded()
        {
            Updater updater = Serve("99.0");
            Assert.True(updater.CheckForUpdates(true, true));
            Assert.True(updater.DownloadUpdates());
            Assert.Equal("notes", File.ReadAllText(Path.Combine(updates, "notes.txt")));
            updater.WriteTimestampFile();
            Assert.True(File.Exists(Path.Combine(ZALTADORRegistry.ConfigFilePath, "lastUpdateCheck.txt")));

            // Serving the client assembly's own version checks that an equal version does not
            // count as an update.
            Assert.False(Serve(typeof(Updater).Assembly.GetName().Version.ToString()).CheckForUpdates(true, true));
        }

        [Fact]
        public void FailedOrRecentChecksAreFalse()
        {
            // A server at loopback port 1 that cannot be reached must make the check return false.
            UpdateChecker.Properties.Settings.Default["UpdateServer"] = "http://127.0.0.1:1/";
            Assert.False(new Updater().CheckForUpdates(true, true));

            // A listed file that the server lacks.
            Updater updater = Serve("99.0");
            Assert.True(updater.CheckForUpdates(true, true));
            File.Delete(Path.Combine(server, "notes.txt"));
            Assert.False(updater.DownloadUpdates());

            // Within a day of the last check no server is asked unless forced.
            updater.WriteTimestampFile();
            Assert.False(Serve("99.0").CheckForUpdates(true, false));
        }
    }
}
