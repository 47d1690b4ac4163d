/*
 * Holds two decimal differences as public fields, one for money and one for bonus, with no logic
 * of their own.
 */
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;

namespace Belvinix.Core.Composite.Procat
{
    public class DeltaContext
    {
        
        /// <summary>
        ///     Дельта монетки
        /// </summary>
        public decimal MoneyDelta;

        public decimal BonusDelta;
    }
}
