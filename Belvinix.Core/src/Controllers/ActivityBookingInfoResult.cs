using System.Collections.Generic;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.Tariffs;

namespace Belvinix.Core.Controllers
{
    /// <summary>
    /// Результат резервации
    /// </summary>
    public class ActivityBookingInfoResult : AbiResultBase
    {
        /// <summary>
        /// Информация о брони
        /// </summary>
        public List<ActivityBookingInfo> ActivityBookingInfo;

		/// <summary>
		/// Информация о прейскурантном стеке
		/// </summary>
        public PriceStack PriceStack;

        /// <summary>
        /// Информация о контексте прейскуранта
        /// </summary>
        public PriceContext PriceContext;

        /// <summary>
        /// Возвращает сумму
        /// </summary>
        /// <returns></returns>
        public decimal GetAmount()
        {
            // A result built without a price stack, such as a failed booking, reports a zero
            // amount instead of throwing.
            if( PriceStack == null )
                return decimal.Zero;

            return PriceStack.Amount;
        }

        /// <summary>
        /// Возвращает стоиммость
        /// </summary>
        public decimal Cost
        {
            get
            {
                // A failed result always costs zero, whatever price stacks it holds.
                if (!IsSuceeded)
                {
                    return decimal.Zero;
                }

                // The second stack takes precedence when present, so the cost comes from
                // PriceStack2 and PriceStack is only the fallback.
                var stack = PriceStack2 ?? PriceStack;
                return stack.Amount;
            }
        }

        /// <summary>
        /// Создает резервацию
        /// </summary>
        /// <param name="bi"></param>
        /// <param name="pc"></param>
        /// <param name="ps"></param>
        /// <param name="pc2"></param>
        /// <param name="ps2"></param>
        /// <param name="isSuceeded"></param>
        /// <param name="payMean"></param>
        /// <returns></returns>
        public static ActivityBookingInfoResult Create(List<ActivityBookingInfo> bi = null, PriceContext pc = null, PriceStack ps = null, PriceContext pc2 = null, PriceStack ps2 = null, bool isSuceeded = false, PayMean payMean = null)
        {
            // The payMean argument is assigned to PayMean on results made here.
            return new ActivityBookingInfoResult
            {
                ActivityBookingInfo = bi,
                PriceContext = pc,
                PriceStack = ps,
                PriceContext2 = pc2,
                PriceStack2 = ps2,
                IsSuceeded = isSuceeded,
                PayMean = payMean
            };
        }

        /// <summary>
        /// Create
        /// </summary>
        /// <param name="good"></param>
        /// <returns></returns>
        public static ActivityBookingInfoResult Create(GoodsEntryEx good)
        {
            // A goods entry always yields a succeeded result, with its base price as the stack and
            // no second stack.
            return new ActivityBookingInfoResult
            {
                ActivityBookingInfo = good.ActivityBookingInfo,
                PriceContext = good.PriceContext,
                PriceStack = good.PriceBase,
                IsSuceeded = true
            };
        }
    }
}
