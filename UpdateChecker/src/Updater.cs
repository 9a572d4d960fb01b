using ZALTADOR.General.Registry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml;

namespace ZALTADOR.General.Updater.Client
{
    /// <summary>
    /// Asks the update server (the UpdateServer setting) for update.xml,
    /// &lt;Update&gt;&lt;Version&gt;1.1.0&lt;/Version&gt;&lt;File&gt;name&lt;/File&gt;...&lt;/Update&gt;,
    /// and downloads the listed files into the Updates folder, where Update.exe takes them from.
    /// </summary>
    public class Updater
    {
        /// <summary>
        /// Kept under ConfigFilePath and holds a single round-trip ("o") timestamp written by
        /// WriteTimestampFile.
        /// </summary>
        private const string TimestampFileName = "lastUpdateCheck.txt";

        /// <summary>
        /// Relative names are resolved against this base, so it needs a trailing slash to keep its
        /// last path segment. For example, a base ending in /upd/ gives /upd/update.xml, while a
        /// base ending in /upd gives /update.xml.
        /// </summary>
        private Uri server;
        /// <summary>
        /// Set by each CheckForUpdates call, and it also governs the reports from a later
        /// DownloadUpdates.
        /// </summary>
        private bool silently;
        /// <summary>
        /// Names from the last check whose XML was read; DownloadUpdates fetches exactly these
        /// names.
        /// </summary>
        private List<string> files = new List<string>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Updater()
        {
            server = new Uri(UpdateChecker.Properties.Settings.Default.UpdateServer);
        }

        /// <summary>
        /// True when the server offers a version newer than this program's. With force false, no
        /// server is asked within a day of the last check that WriteTimestampFile recorded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckForUpdates(bool silently, bool force)
        {
            this.silently = silently;
            // With no readable timestamp, GetLastCheckTime returns MinValue, so the difference is
            // far above a day and the server is asked.
            if (!force && DateTime.Now - GetLastCheckTime() < TimeSpan.FromDays(1))
                return false;

            try
            {
                XmlDocument update = new XmlDocument();
                using (WebClient client = new WebClient())
                {
                    update.LoadXml(client.DownloadString(new Uri(server, "update.xml")));
                }
                // A missing Version element or text that Version cannot parse throws. The catch
                // below then counts this as no update.
                Version version = new Version(update.SelectSingleNode("Update/Version").InnerText.Trim());

                // The list is cleared only after the version has parsed, so a check that fails
                // earlier keeps the previous list.
                files.Clear();
                foreach (XmlNode file in update.SelectNodes("Update/File"))
                    files.Add(file.InnerText.Trim());

                // Versions compare part by part, so 1.10.0 is newer than 1.9.0. An omitted part
                // ranks below zero, so a server version of 1.1.0 is not newer than an assembly
                // version of 1.1.0.0.
                return version > typeof(Updater).Assembly.GetName().Version;
            }
            catch (Exception ex)
            {
                // Only the exception message is shown, and nothing is shown at all in silent mode.
                Report("Не удалось проверить наличие обновлений на сервере " + server + "\nДетали: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// True when every file that the last check listed has arrived in the Updates folder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DownloadUpdates()
        {
            // CreateDirectory also succeeds when the folder already exists, so repeated downloads
            // reuse it.
            string updates = Directory.CreateDirectory(Path.Combine(ZALTADORRegistry.AppPath, "Updates")).FullName;
            try
            {
                using (WebClient client = new WebClient())
                {
                    // Files are fetched in list order, and an existing file with the same name is
                    // overwritten. A failure stops the loop, and files already written stay in
                    // place.
                    foreach (string file in files)
                        client.DownloadFile(new Uri(server, file), Path.Combine(updates, file));
                }
                // An empty file list also returns true, without any download.
                return true;
            }
            catch (Exception ex)
            {
                Report("Не удалось загрузить обновления с сервера " + server + "\nДетали: " + ex.Message);
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteTimestampFile()
        {
            // The "o" format keeps the local offset, and GetLastCheckTime reads it back with
            // RoundtripKind.
            File.WriteAllText(Path.Combine(ZALTADORRegistry.ConfigFilePath, TimestampFileName), DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private DateTime GetLastCheckTime()
        {
            DateTime lastCheck;
            string timestampFile = Path.Combine(ZALTADORRegistry.ConfigFilePath, TimestampFileName);
            // A missing file or text that does not parse both count as never checked.
            if (File.Exists(timestampFile) && DateTime.TryParse(File.ReadAllText(timestampFile), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out lastCheck))
                return lastCheck;
            return DateTime.MinValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Report(string message)
        {
            // Silent mode drops the message entirely; callers still see the false return.
            if (!silently)
                MessageBox.Show(message, "Проверка обновлений", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
