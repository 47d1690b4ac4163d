/*
 * Activates a timed means of payment that must also be a Stock. Afterwards it accepts the member
 * changes to Start, End and IsTimePatternApplied, except in one pass-related case where those
 * changes are left as they are.
 */
namespace Belvinix.Core.MeansOfPay
{
    using Belvinix.Common.Misc.JetBrains.Annotations;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Common.Misc.Extensions.System;
    using System;
    public class TryActivateActivity
    {
        public static bool TryActivate([NotNull] ITimeable payMean, DateTime operationTime, bool isFromPass, bool isDecide)
        {
            // The argument must be non-null and a Stock, or an exception is thrown before anything
            // changes.
            if (payMean == null)
            {
                throw new ArgumentNullException("payMean");
            }
            Stock stock = payMean as Stock;
            if (stock == null)
            {
                throw new ArgumentException("payMean is not stock");
            }
            if (operationTime == default(DateTime))
            {
                operationTime = DateTimeExtensions.Now;
            }
            TimePattern oldTimePattern = payMean.TimePattern;
            // The flag is true only when the call comes from a pass, isDecide is set and the time
            // pattern is not yet applied. For example, the inputs (true, true, false) give true,
            // and every other combination gives false.
            bool flag = ((isFromPass && isDecide) && !payMean.IsTimePatternApplied);
            // isFromPass is inverted for the underlying call.
            payMean.TryActivate(!isFromPass, operationTime);
            // When the flag is true, the three member changes are not accepted here and the method
            // returns true.
            if (!flag)
            {
                stock.AcceptMemberChanges("Start");
                stock.AcceptMemberChanges("End");
                stock.AcceptMemberChanges("IsTimePatternApplied");
            }
            return flag;
        }
    }
}
