using System.Runtime.InteropServices;
using System.Text;

namespace RemoveExistingPCST
{
    /// <summary>
    /// Uninstalls every product related to the upgrade code given as the first argument, except
    /// per-machine installs.
    /// </summary>
    class Program
    {
        public enum INSTALLSTATE
        {
            INSTALLSTATE_NOTUSED        = -7,  // component disabled
            INSTALLSTATE_BADCONFIG      = -6,  // configuration data corrupt
            INSTALLSTATE_INCOMPLETE     = -5,  // installation suspended or in progress
            INSTALLSTATE_SOURCEABSENT   = -4,  // run from source, source is unavailable
            INSTALLSTATE_MOREDATA       = -3,  // return buffer overflow
            INSTALLSTATE_INVALIDARG     = -2,  // invalid function argument
            INSTALLSTATE_UNKNOWN        = -1,  // product is not configured
            INSTALLSTATE_BROKEN         = 0,   // product is corrupt
            INSTALLSTATE_ADVERTISED     = 1,   // product is advertised but not installed
            INSTALLSTATE_REMOVED        = 1,
            INSTALLSTATE_ABSENT         = 2,
            INSTALLSTATE_LOCAL          = 3,   // product is installed locally
            INSTALLSTATE_SOURCE         = 4,
            INSTALLSTATE_DEFAULT        = 5,
        }

        public enum INSTALLLEVEL
        {
            INSTALLLEVEL_DEFAULT = 0x0000,
            INSTALLLEVEL_MINIMUM = 0x0001, // install the product using the minimum install level
            INSTALLLEVEL_MAXIMUM = 0xFFFF, // install using the maximum install level
        }
        public enum MSIINSTALLCONTEXT
        {
            MSIINSTALLCONTEXT_NONE          = 0,
            MSIINSTALLCONTEXT_USERMANAGED   = 1,
            MSIINSTALLCONTEXT_USERUNMANAGED = 2,
            MSIINSTALLCONTEXT_MACHINE       = 4,
            MSIINSTALLCONTEXT_ALL           = 7,
        }

        [DllImport("msi.dll")]
        static extern uint MsiEnumRelatedProducts(
            string lpUpgradeCode,
            uint dwReserved,
            uint lpProductIndex,
            StringBuilder lpProductBuf);

        [DllImport("msi.dll", EntryPoint = "MsiEnumProductsExW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern uint MsiEnumProductsEx(
            string szProductCode,
            string szUserSid,
            uint dwContext,
            uint dwIndex,
            string szInstalledProductCode,
            out uint pdwInstalledProductContext,
            string szSid,
            ref uint pccSid);

        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        static extern uint MsiConfigureProduct(
            string szProductCode,
            int iInstallLevel,
            INSTALLSTATE eInstallState);

        static void Main(string[] args)
        {
            // Every exception is swallowed so the surrounding installation continues.
            try
            {
                uint i = 0;
                // Capacity 39 holds a 38-character braced product GUID plus the terminating null.
                var sbBuf = new StringBuilder(39);

                uint suppress = (uint)MSIINSTALLCONTEXT.MSIINSTALLCONTEXT_MACHINE;

                // A missing argument throws here, and the catch below swallows it, so the process
                // exits quietly.
                string szUpgradeCode = args[0];

                // A zero result means a related product code was written to the buffer; any other
                // result ends the loop.
                while (MsiEnumRelatedProducts(szUpgradeCode, 0, i, sbBuf) == 0)
                {
                    string relatedProductCode = sbBuf.ToString();
                    string installedProductCode = new string(new char[40]);
                    uint context = (uint)MSIINSTALLCONTEXT.MSIINSTALLCONTEXT_ALL;
                    uint cchSID = 300;
                    string szSid = new string(new char[300]);
                    // Only the first matching product is asked for (index 0); its context comes
                    // back through pdwInstalledContext.
                    var status = MsiEnumProductsEx(relatedProductCode, "s-1-1-0", context,
                        0, installedProductCode, out uint pdwInstalledContext, szSid, ref cchSID);

                    // Only products whose installed context differs from per-machine are
                    // uninstalled; a nonzero status skips the product.
                    if (status == 0 && pdwInstalledContext != suppress)
                    {
                        // A removed product shifts the next one into index i, so that index is asked
                        // again; a failed uninstall does not stop the remaining products.
                        if (MsiConfigureProduct(relatedProductCode, (int)INSTALLLEVEL.INSTALLLEVEL_DEFAULT, INSTALLSTATE.INSTALLSTATE_ABSENT) == 0)
                            continue;
                    }
                    i++;
                    sbBuf = new StringBuilder(39);
                }
            }
            catch
            {
                // do not log/break the whole install because of it
            }
        }
    }
}
