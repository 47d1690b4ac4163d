/*
 * Derives a tariff cost as price times count and the money left after a discount, then requires
 * every amount to be non-negative and the cost to split exactly into that money, discount and
 * bonus; a failure throws PriceValidationFailedException.
 */
using Belvinix.Common.Misc;

namespace Belvinix.Core.Tarifficators
{
    public class SimpleTarifficatorActivity
    {
        /// <summary>
        /// Because the discount is subtracted and then added back, this passes only when money plus
        /// bonus equals price times count: price 50, count 2, money 90, discount 10, bonus 20 gives
        /// 80 + 10 + 20 = 110 against cost 100 and throws.
        /// </summary>
        public static void CalculateAndValidate(decimal price, decimal count, decimal money, decimal discount, decimal bonus, out decimal cost, out decimal moneyWithDiscountApplied)
        {
            cost = CalculateCost(price, count);
            moneyWithDiscountApplied = CalculateDiscountedMoney(money, discount);
            Validate(price, count, discount, bonus, cost, moneyWithDiscountApplied);
        }

        public static void Validate(decimal price, decimal count, decimal discount, decimal bonus, decimal cost, decimal moneyWithDiscountApplied)
        {
            // Checked before the sum, so a negative part cannot offset an excess elsewhere and
            // still balance.
            if (price < 0 || count < 0 || discount < 0 || bonus < 0 || cost < 0 || moneyWithDiscountApplied < 0)
            {
                throw new PriceValidationFailedException("Negative amount detected");
            }

            // The cost must split exactly: cost = money after discount + discount + bonus. For
            // example, 3 × 100 = 300 = 250 + 30 + 20.
            if (cost != moneyWithDiscountApplied + discount + bonus)
            {
                throw new PriceValidationFailedException("Total cost was not correctly divided beetween money, discount and bonuses");
            }
        }

        /// <summary>
        /// No clamp is applied. A discount larger than money gives a negative result, which
        /// Validate rejects.
        /// </summary>
        public static decimal CalculateDiscountedMoney(decimal money, decimal discount)
        {
            return money - discount;
        }

        /// <summary>
        /// Decimal multiplication throws OverflowException instead of wrapping on huge values.
        /// </summary>
        public static decimal CalculateCost(decimal price, decimal count)
        {
            return price * count;
        }

    }
}
