namespace Belvinix.Core.SkiKassir
{
    /// <summary>
    /// Тройка "вид скидки, правило, скидка" для выбора скидки по правилу (Cashier.CheckRuleDiscount).
    /// </summary>
    internal class DiscountRuleChoice<T1, T2, T3>
    {
        public DiscountRuleChoice(T1 discountType, T2 rule, T3 discount)
        {
            DiscountType = discountType;
            Rule = rule;
            Discount = discount;
        }

        public T1 DiscountType { get; private set; }

        public T2 Rule { get; private set; }

        public T3 Discount { get; private set; }
    }
}
