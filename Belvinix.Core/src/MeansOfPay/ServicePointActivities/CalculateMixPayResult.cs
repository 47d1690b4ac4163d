/*
 * Holds CalculateMixPay's output: the updated deltas, which money and bonus options are allowed,
 * the amounts to pay or add, and whether payment is complete.
 */
namespace Belvinix.Core.MeansOfPay.ServicePointActivities
{
    public class CalculateMixPayResult
    {
        public decimal MoneyDelta;
        public decimal BonusDelta;
        public bool CanPayBonus;
        public bool CanPayMoney;
        public bool CanAddBonus;
        public decimal BonusAmountToAdd;
        public decimal MoneyAmountToPay;
        public decimal BonusAmountToPay;
        public bool IsCompletePay;
    }
}
