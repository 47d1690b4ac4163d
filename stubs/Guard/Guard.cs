// Stand-in for the local licence key (Guard, a hardware key read through its driver), which can't be had here.
// It reports that no key is present: IsPresent = false, LicenseStatus = NoLicense, no options, no application.
// Compiled into ALVITIA.Common (ALVITIA.Common/ALVITIA.Common.csproj), where its namespace puts it.
namespace ALVITIA.Common.Licensing
{
    public static class Guard
    {
        public static bool IsPresent
        {
            get { return false; }
        }

        public static LicenseStatus LicenseStatus
        {
            get { return LicenseStatus.NoLicense; }
        }

        public static LicenseOptions LicenseOptions
        {
            get { return LicenseOptions.None; }
        }

        public static int ApplicationId
        {
            get { return 0; }
        }
    }
}
