using System;
using System.IO;
using System.Reflection;

namespace ZALTADOR.General.Validation
{
    static class LicenseManagerFactory
    {
        /// <summary>
        /// CryptoLicenseManager is the only licence manager; the context names the program.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static LicenseManager GetLicenseManager(string context)
        {
            // Mono loads the types of a class's fields when a method that creates the class is
            // compiled, before CryptoLicenseManager's constructor can register its handler for
            // CryptoLicensing, and no method of that class can run until the library is loaded.
            // So the library is loaded from the same resource here first, and the manager is
            // created in a method of its own.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(LoadCryptoLicensing);
            LicenseManager licenseManager = CreateCryptoLicenseManager();
            licenseManager.Context = context;
            return licenseManager;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static LicenseManager CreateCryptoLicenseManager()
        {
            return new CryptoLicenseManager();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static Assembly LoadCryptoLicensing(object sender, ResolveEventArgs args)
        {
            if (!args.Name.StartsWith("CryptoLicensing"))
                return null;
            using (Stream stream = typeof(LicenseManagerFactory).Assembly.GetManifestResourceStream("CryptoLicensing.dll"))
            using (MemoryStream bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return Assembly.Load(bytes.ToArray());
            }
        }
    }
}
