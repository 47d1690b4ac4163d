/*
 * Command code strings for cancelling, stored pledges and cashier permission.
 */
namespace Belvinix.Core.SkiLease
{
    public class ProcatConstants
    {
        public const string CommandCancel = "CANCEL";
        public const string CommandStoredPledge = "PLEDGE";
        public const string CommandCashierAllow = "CASHIER_ALLOW";
    }
}
