/*
 * Holds one payment on a check: pay type, amount, reference, optional payer and extra data.
 */
namespace Belvinix.Core.Data.Access
{
    public class CheckPay
    {
        public int CheckId;
        public int CheckPayTypeId;
        public decimal Amount;
        public string ExtendedData;
        public string ReferenceNo;
        public int? PayerClientId;
    }
}
