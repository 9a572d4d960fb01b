using System;
using System.IO;
using System.Reflection;

namespace ZALTADOR.General.Registry
{
    /// <summary>
    /// Folders, names and build details shared by the ZALTADOR programs.
    /// </summary>
    public static class ZALTADORRegistry
    {
        /// <summary>
        /// Machine-wide folder of the product; it holds Academic.lic.
        /// </summary>
        public static string AllUserCoreFilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sample Vendor", "ElreDor"); }
        }

        /// <summary>
        /// Per-user folder of licence.txt and licenceHistory.dat, created on first use since
        /// callers write into it.
        /// </summary>
        public static string ConfigFilePath
        {
            get { return Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sample Vendor", "ElreDor")).FullName; }
        }

        /// <summary>
        /// True only in a build with the BETA symbol defined.
        /// </summary>
        public static bool IsBeta
        {
#if BETA
            get { return true; }
#else
            get { return false; }
#endif
        }

        public static string Context { get; set; }

        /// <summary>
        /// Folder of the running program.
        /// </summary>
        public static string AppPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static string ProductName
        {
            get { return "ElreDor"; }
        }

        public static string ApplicationName
        {
            get
            {
                Assembly program = Assembly.GetEntryAssembly();
                return program == null ? ProductName : program.GetName().Name;
            }
        }
    }
}
