/*
 * Checks that a time-bound payment means may be used at a given moment, and deactivates it once
 * its period has run out. AssertPeriod refuses early calendar activation, then checks by pattern
 * type that opTime, or failing that secondTime, falls inside Start..End. It then checks day-type
 * validity and throws AtWrongDateTimeException with a log and a display text. The finally block
 * runs on success and on every exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Belvinix.Common;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Common.Misc.JetBrains.Annotations;
using Belvinix.Core.Properties;

namespace Belvinix.Core.Transaction.Terminators
{
    public class ActPeriodTerminator
    {
        /// <summary>
        /// True only for an applied pattern whose Start and End both lie before the given time, or
        /// whose Start equals End, which is a zero-length period.
        /// </summary>
        private static bool MustDeactivate(ITimeable payMean, DateTime opTime)
        {
            return payMean.IsTimePatternApplied && ((payMean.Start < opTime && payMean.End < opTime) || (payMean.Start == payMean.End));
        } 
        
        public static void AssertPeriod([NotNull] ITimeable payMean, DateTime opTime, DateTime secondTime = default(DateTime))
        {
            if (payMean == null)
                throw new ArgumentNullException("payMean");

            // With secondTime defaulting to opTime, every "opTime != secondTime" fallback below is
            // skipped.
            if (opTime == default(DateTime))
                opTime = DateTimeExtensions.Now;

            if (secondTime == default(DateTime))
                secondTime = opTime;

            try
            {
                TimePattern tp = payMean.TimePattern;

                var exceptionMessage = new StringBuilder();
                exceptionMessage.AppendFormat(Resources.ActPeriodTerminator_TimeEnd_Fromat, opTime);

                // Applies only before the pattern is applied: a calendar-activated pattern cannot
                // be started before CanActivateFrom.
                if (!payMean.IsTimePatternApplied && tp.ActivateType == ActivateTypes.Calendarium && tp.CanActivateFrom > opTime)
                {
                    throw new AtWrongDateTimeException(string.Format(Resources.ActPeriodTerminator_TryingActivateErliar_Format1, tp.CanActivateFrom),
                                                       string.Format(Resources.ActPeriodTerminator_TryingActivateErliar_Format2, tp.CanActivateFrom));
                }                

                bool ok;
                string errorMsg;

                switch (tp.Type)
                {
                    // ByType patterns skip the period bounds, but still face the expiry and
                    // day-type checks below.
                    case TimePatternType.ByType:
                        ok = true;
                        break;

                    case TimePatternType.Days:
                    case TimePatternType.Sessional:
                    case TimePatternType.ThreeAsOne:
                    case TimePatternType.DotByTime:
                    case TimePatternType.CheckOutTime:
                        // The bounds are inclusive and a Start equal to End never passes. With
                        // Start 9:00 and End 17:00, an opTime of 17:00 passes; 17:01 fails unless
                        // secondTime, say 16:00, lies inside.
                        ok = !(opTime < payMean.Start) && !(opTime > payMean.End) 
                                          && payMean.Start != payMean.End;

                        if (!ok && opTime != secondTime)
                        {
                            ok = !(secondTime < payMean.Start) && !(secondTime > payMean.End) 
                                                  && payMean.Start != payMean.End;
                        }

                        exceptionMessage.AppendFormat(Resources.ActPeriodTerminator_BeginEnd_Format, payMean.Start, payMean.End);
                        break;

                    default:
                        // An unknown pattern type throws here, yet the finally block still runs
                        // its deactivation check.
                        throw new NotSupportedException(tp.Type.ToString());
                }

                // Even an in-range time fails when secondTime is already past expiry. The display
                // message says "too early" only when opTime precedes Start, and "ended" otherwise.
                if (!ok || MustDeactivate(payMean, secondTime))
                {
                    string message = opTime < payMean.Start
                                         ? string.Format(Resources.ActPeriodTerminator_TryingActivateErliar_Format2, payMean.Start)
                                         : string.Format(Resources.ActPeriodTerminator_TimeIsEnded, payMean.End);
                    throw new AtWrongDateTimeException(exceptionMessage.ToString(), message);
                }
                
                // The day type and allowed margin are checked for opTime first; a valid secondTime
                // cancels the error.
                if (!payMean.IsValidForDate(SkiObjectsHelper.DayTypeByDate(opTime), opTime, payMean.TimePattern.AllowedBeforeOrAfter, out errorMsg))
                {
                    bool throwError = true;
                    string errorMsg2;
                    if (secondTime != opTime && payMean.IsValidForDate(SkiObjectsHelper.DayTypeByDate(secondTime), secondTime, payMean.TimePattern.AllowedBeforeOrAfter, out errorMsg2))
                    {
                        throwError = false;
                    }
                    if (throwError)
                    {
                        throw new AtWrongDateTimeException(exceptionMessage.ToString(), errorMsg);
                    }
                }
            }
            finally
            {
                // Uses opTime rather than secondTime, so deactivation follows the main operation
                // time.
                if (MustDeactivate(payMean, opTime))
                {
                    // Deactivation requires payMean to be an AccountStock; any other ITimeable
                    // makes this cast throw.
                    var ms = (AccountStock)payMean;
                    ms.IsActive = false;

                    // An uncommitted stock is only changed in memory, and is saved later together
                    // with its owner.
                    if (ms.IsCommitted)
                    {
                        StockDataAccess<AccountStock, AccountStockAccessor>.CreateInstance().Update(ms);
                    }
                }
            }
        }
    }
}
