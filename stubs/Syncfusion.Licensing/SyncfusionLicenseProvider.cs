// Stand-in for the Syncfusion.Licensing package (not served here): a licence check that always
// refuses. No key is accepted; the controls run unlicensed.
using System;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
            Console.WriteLine("Licencia de Syncfusion rechazada: los controles corren sin licencia.");
        }
    }
}
