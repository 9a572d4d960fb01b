/*
 * Runs a Windows Forms update launcher. It sets the client context and exits unless the license
 * check passes. If a marker file exists in the Vendors folder, it starts Update.exe at once.
 * Otherwise it calls CheckForUpdates, DownloadUpdates and WriteTimestampFile, in that order, on
 * one Updater instance. Failures to start Update.exe are shown in a message box and are not
 * rethrown.
 */
using ZALTADOR.Client;
using ZALTADOR.General.Registry;
using ZALTADOR.General.Updater.Client;
using ZALTADOR.General.Utils;
using ZALTADOR.General.Validation;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace UpdateChecker
{
    static class Program
    {
        /// <summary>
        /// Точка входа в приложение
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [STAThread]
        private static void Main()
        {
            ZALTADORRegistry.Context = Contexts.Client;
            // The registry context is set first because Validator copies that same context from
            // it.
            Validator.Context = ZALTADORRegistry.Context;

            if (!Validator.ValidateLicense(false))
                return;

            // When test.update.bus exists under AppPath\Vendors, the check and download are
            // skipped and Main returns after trying to start Update.exe.
            string file = Path.Combine(Path.Combine(ZALTADORRegistry.AppPath, "Vendors"), "test.update.bus");
            if (File.Exists(file))
            {
                try
                {
                    System.Diagnostics.Process.Start(
                        Path.Combine(ZALTADORRegistry.AppPath, "Update.exe"));
                }
                catch (System.Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(
                        "Не удалось запустить обновление " + ZALTADORRegistry.ProductName + "\nДетали: " + ex.ToString(),
                        "Запуск Update.exe",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }

                return;
            }

            bool userInteract = true;
            Updater updater = new Updater();

            // A true result leads to the download step. When DownloadUpdates then returns false,
            // Main ends with no timestamp written and no message shown.
            if (updater.CheckForUpdates(false, true))
            {
                if (updater.DownloadUpdates())
                {
                    // The timestamp is written before the user is asked, so answering No still
                    // records the completed download.
                    updater.WriteTimestampFile();

                    if (System.Windows.Forms.MessageBox.Show(
                        "Загружена новая версия, автоматически установить обновление?",
                        "Обновление",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        try
                        {
                            System.Diagnostics.Process.Start(
                                Path.Combine(ZALTADORRegistry.AppPath, "Update.exe"));
                        }
                        catch (System.Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show(
                                "Не удалось запустить обновление " + ZALTADORRegistry.ProductName + "\nДетали: " + ex.ToString(),
                                "Запуск Update.exe",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                        }
                    }
                }
            }
            else if (userInteract)
            {
                // When no update is found, the timestamp is also written before the informational
                // dialog appears.
                updater.WriteTimestampFile();
                System.Windows.Forms.MessageBox.Show("Обновления на сервере отсутствуют.\nНастоящая версия является актуальной для " + ZALTADORRegistry.ApplicationName + ".", "Проверка обновлений",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
