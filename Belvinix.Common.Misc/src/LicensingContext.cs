/*
 * Maps license module ids to names and turns the current license into feature flags and a readable
 * summary. The flags read the license state kept by Guard. All of CashierData and
 * AdminData.IsProcessing first defer to SoftwareLicensing.Instance when that is enabled, and
 * otherwise the flags test bits of Guard.LicenseOptions. GetTextDefinition builds the summary from
 * the status text, the end date and the option lines for the running application.
 */
using ALVITIA.Common.Licensing;
using System.Text;

namespace Belvinix.Common.Misc
{
    public static class LicensingContext
    {
        // license modules id pairs:

        /// <summary>Admin</summary>
        public const int Admin = 14;

        /// <summary>Cashier</summary>
        public const int Cashier = 15;

        /// <summary>Lease</summary>
        public const int Lease = 16;

        /// <summary>Server</summary>
        public const int Server = 17;

        /// <summary>Sensei</summary>
        public const int Sensei = 18;

        /// <summary>R2-D2</summary>
        public const int R2D2 = 19;

        /// <summary>Dashboard</summary>
        public const int Dashboard = 20;

        /// <summary>Domino</summary>
        public const int Domino = 21;

        /// <summary>Reporter</summary>
        public const int Reporter = 22;

        /// <summary>Exporter</summary>
        public const int Exporter = 23;

        /// <summary>MobileMonitoring</summary>
        public const int MobileMonitoring = 24;

        /// <summary>Smth</summary>
        public const int Smth = 25;

        /// <summary>AgreementManager</summary>
        public const int AgreementManager = 27;

        /// <summary>SkiMonitor</summary>
        public const int SkiMonitor = 29;

        /// <summary>SkiLeaseReservationManager</summary>
        public const int SkiLeaseReservationManager = 30;

        /// <summary>
        /// Извлечь наименование модуля
        /// </summary>
        public static string GetModuleName(int id)
        {
            // Ids 26 and 28 have no constant and, like any unknown id, fall through to
            // string.Empty.
            if (id == Admin) return "Admin";
            if (id == Cashier) return "Cashier";
            if (id == Lease) return "Lease";
            // Server maps to string.Empty, the same result as an unknown id, so callers cannot
            // tell the two apart by the name alone.
            if (id == Server) return string.Empty;
            if (id == Sensei) return "Sensei";
            if (id == R2D2) return "R2D2";
            if (id == Dashboard) return "DashBoard";
            // Several names differ from their constant names. Domino gives Video, Smth gives
            // MobileTerminal, SkiMonitor gives Monitor, and Dashboard gives DashBoard with a
            // capital B.
            if (id == Domino) return "Video";
            if (id == Reporter) return "Reporter";
            if (id == Exporter) return "Exporter";
            if (id == MobileMonitoring) return "MobileMonitoring";
            if (id == Smth) return "MobileTerminal";
            if (id == AgreementManager) return "AgreementManager";
            if (id == SkiMonitor) return "Monitor";
            if (id == SkiLeaseReservationManager) return "LeaseReservationManager";
            return string.Empty;
        }

        public static bool IsDemo
        {
            // True only when Guard reports Demo status; any other status, including NoLicense,
            // gives false.
            get { return LicenseStatus.Demo == Guard.LicenseStatus; }
        }

        public static string GetTextDefinition(LicenseBase licence)
        {
            var sb = new StringBuilder();
            // Demo and NoLicense return a fixed resource text at once, so the StringBuilder is
            // used only for other statuses.
            if (licence.Status == LicenseStatus.Demo)
                return CommonResources.LicensingContext_Demo;
            if (licence.Status == LicenseStatus.NoLicense)
                return CommonResources.LicensingContext_LicenseNotFound;

            if (licence.EndDate.HasValue)
                sb.AppendFormat(CommonResources.LicensingContext_LicenseEndDate, licence.EndDate);
            else
                sb.Append(CommonResources.LicensingContext_LicenseNoEndDate);

            // Only the Admin and Cashier applications add option lines. For any other
            // ApplicationId the summary holds just the end-date text.
            switch (Guard.ApplicationId)
            {
                case LicensingContext.Admin:
                    LicensingContext.AdminData.LicenseOptions(sb);
                    break;
                case LicensingContext.Cashier:
                    LicensingContext.CashierData.LicenseOptions(sb);
                    break;
            }

            return sb.ToString();
        }

        #region CashierData

        public static class CashierData
        {
            public static bool IsLease
            {
                get
                {
                    // When SoftwareLicensing is enabled its answer is final, and Guard's options
                    // are not consulted.
                    if (SoftwareLicensing.Instance.IsEnabled)
                        return SoftwareLicensing.Instance.IsCashierLease;

                    // Otherwise bit 2 decides. For example, options 6 (4 + 2) give true here and
                    // also true for IsCashControl, which tests bit 4.
                    return ((int)Guard.LicenseOptions & 2) > 0;
                }
            }

            public static bool IsCashControl
            {
                get
                {
                    if (SoftwareLicensing.Instance.IsEnabled)
                        return SoftwareLicensing.Instance.IsCashierCashControl;

                    return ((int)Guard.LicenseOptions & 4) > 0;
                }
            }

            /// <summary>
            /// Appends one line per enabled option, lease first and then cash control; nothing is
            /// appended when neither flag is set.
            /// </summary>
            internal static void LicenseOptions(StringBuilder sb)
            {
                if (IsLease)
                    sb.AppendLine(CommonResources.CashierData_LicenseOptions_Lease);

                if (IsCashControl)
                    sb.AppendLine(CommonResources.CashierData_LicenseOptions_CashControl);
            }
        }

        #endregion

        #region AdminData

        /// <summary>
        /// IsMontoring never checks Guard.IsPresent, and IsProcessing skips that check when
        /// SoftwareLicensing is enabled. The other flags all require a present guard.
        /// </summary>
        public static class AdminData
        {
            public static bool OldLicense
            {
                get
                {
                    // True when none of the bits 1, 2, 4 and 8 is set, for example with options 0
                    // or 16. IsDeposit, IsTurnstyle, IsProCat and IsZone all grant their feature
                    // in that case.
                    return ((int)Guard.LicenseOptions & 15) == 0;
                }
            }

            /// <summary>
            /// Лизинг
            /// </summary>
            public static bool IsDeposit
            {
                get
                {
                    // The mask is the Lease constant, 16, so bit 16 decides. With a present guard,
                    // options 17 give true, options 1 give false, and demo status or OldLicense
                    // also give true.
                    return Guard.IsPresent && (IsDemo || OldLicense || ((int)Guard.LicenseOptions & Lease) > 0);
                }
            }

            public static bool IsMontoring
            {
                get
                {
                    // Only bit 32 counts here: presence, demo status and OldLicense are not
                    // checked.
                    return ((int)Guard.LicenseOptions & 32) > 0;
                }
            }

            public static bool IsTurnstyle
            {
                get
                {
                    // Follows the same pattern as IsDeposit, but with bit 2. With a present guard,
                    // options 2 or 0 give true and options 1 give false.
                    return Guard.IsPresent && (IsDemo || OldLicense || ((int)Guard.LicenseOptions & 2) > 0);
                }
            }

            /// <summary>
            /// ProCat
            /// </summary>
            public static bool IsProCat
            {
                get
                {
                    // Without a guard the result is false even in demo; a present guard in demo
                    // status gives true before any bits are tested.
                    if (!Guard.IsPresent)
                        return false;

                    if (Guard.LicenseStatus == LicenseStatus.Demo)
                        return true;

                    // Bit 4 decides: options 5 give true, options 1 give false, and options 0 give
                    // true through OldLicense.
                    return OldLicense || ((int)Guard.LicenseOptions & 4) == 4;
                }
            }

            public static bool IsZone
            {
                get
                {
                    if (!Guard.IsPresent)
                        return false;

                    if (Guard.LicenseStatus == LicenseStatus.Demo)
                        return true;

                    // Works like IsProCat, but with bit 8.
                    return OldLicense || ((int)Guard.LicenseOptions & 8) == 8;
                }
            }

            public static bool IsProcessing
            {
                get
                {
                    if (SoftwareLicensing.Instance.IsEnabled)
                        return SoftwareLicensing.Instance.IsAdminProcessing;

                    if (!Guard.IsPresent)
                        return false;

                    if (Guard.LicenseStatus == LicenseStatus.Demo)
                        return true;

                    // The Guard path has no OldLicense fallback here, so options 0 give false
                    // outside demo status.
                    return ((int)Guard.LicenseOptions & 64) == 64;
                }
            }

            /// <summary>
            /// Checks each flag in a fixed order and appends one resource line per true flag.
            /// IsProCat writes the AdminData_LicenseOptions_Lease text.
            /// </summary>
            internal static void LicenseOptions(StringBuilder sb)
            {
                if (IsTurnstyle)
                    sb.AppendLine(CommonResources.AdminData_LicenseOptions_Turnstile);

                if (IsProCat)
                    sb.AppendLine(CommonResources.AdminData_LicenseOptions_Lease);

                if (IsZone)
                    sb.AppendLine(CommonResources.AdminData_LicenseOptions_Zone);

                if (IsDeposit)
                    sb.AppendLine(CommonResources.AdminData_LicenseOptions_Deposit);

                if (IsMontoring)
                    sb.AppendLine(CommonResources.AdminData_LicenseOptions_Monitoring);

                if (IsProcessing)
                    sb.AppendLine(CommonResources.AdminData_LicenseOptions_Processing);
            }
        }

        #endregion
    }
}
