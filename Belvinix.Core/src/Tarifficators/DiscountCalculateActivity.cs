/*
 * Wraps PriceManager's discount calculation so that callers get a result value instead of an
 * exception. A null discount type and a PriceManagerException both yield IsDiscountExist false,
 * with a null stack and context. On success, the calculated PriceStack and the context filled in
 * by the manager are returned.
 */
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.Tariffs;

namespace Belvinix.Core.Tarifficators
{
    public class DiscountCalculateActivity
    {
        /// <summary>
        /// Расчёт цены для скидки
        /// </summary>
        /// <param name="type">Тип скидки</param>
        /// <param name="context">Контекст расчёта цены</param>
        /// <param name="stack">Стек цен</param>
        /// <returns>Результат расчёта или null, если не удалось расчитать для заданного контекста или типа скидки</returns>
        public static CalculateDiscountResult CalculateDiscount(DiscountType type, PriceContext context, PriceStack stack)
        {
            bool isDiscountExist;
            PriceContext priceContext = null;
            PriceStack priceStack = null;
            // With a null type the manager is not called at all, and priceContext and priceStack
            // stay null.
            if (type == null)
            {
                isDiscountExist = false;
            }
            else
            {
                var manager = PriceManager.Instance;
                try
                {
                    priceStack = manager.CalculateDiscount(stack, context, type, out priceContext);
                    isDiscountExist = true;
                }
                catch (PriceManagerException)
                {
                    isDiscountExist = false;
                }
            }
            return new CalculateDiscountResult
                       {
                           IsDiscountExist = isDiscountExist,
                           PriceContext = priceContext,
                           PriceStack = priceStack
                       };
        }

        public struct CalculateDiscountResult
        {
            public PriceStack PriceStack { get; set; }
            public PriceContext PriceContext { get; set; }
            /// <summary>
            /// Gives 0 when the calculation was skipped or failed, and for a default struct, so
            /// callers can use it without a null check.
            /// </summary>
            public decimal DiscountAmount
            {
                get
                {
                    if (PriceStack != null)
                        return PriceStack.Amount;
                    return 0m;
                }
            }
            public bool IsDiscountExist;
        }
    }
}
