/*
 * Decides whether a pass may be charged against a limited stock at a given time. AssertPassLimit
 * first applies the offline rules from the global configuration. Then, for online passes with a
 * stock, it asks the stock's CanPass and throws TerminateException with its message.
 * CheckPassLimit turns any exception from that into false.
 */
using System;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Transaction.Terminators
{
    public class PassLimitTerminator
    {
        /// <summary>
        /// The bare catch turns every exception into false, including ones from the configuration
        /// reads.
        /// </summary>
        public static bool CheckPassLimit(CategoriedPassLimitedAccountStockBase pay,
            bool isOffline, DateTime operationTime)
        {
            try
            {
                AssertPassLimit(pay, isOffline, operationTime);

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void AssertPassLimit(CategoriedPassLimitedAccountStockBase pay,
            bool isOffline, DateTime operationTime)
        {
            if (operationTime == default(DateTime))
                operationTime = DateTimeExtensions.Now;

            // Offline rules run before the null check, so an offline pass is checked against the
            // configuration even without a stock.
            AssertOfflineActualisation(isOffline, operationTime);

            // Offline passes are not checked against the stock's own limits.
            if (pay == null || isOffline) return;

            string errorMsg;

            if (!pay.CanPass(operationTime, out errorMsg))
            {
                throw new TerminateException(errorMsg, errorMsg, false);
            }
        }

        internal static void AssertOfflineActualisation(bool isOffline, DateTime operationTime)
        {
            if (operationTime == default(DateTime))
                operationTime = DateTimeExtensions.Now;

            // Offline passes fail outright when the global configuration does not allow them.
            if (isOffline && !Configuration<GlobalConfiguration, EmptyConfig>.Global.AllowOffline)
            {
                throw new TerminateException("Запрещено списание оффлайн проходов", "Запрещено списание оффлайн проходов", false);
            }

            int actTime = Configuration<GlobalConfiguration, EmptyConfig>.Global.OfflineDelta;

            // An OfflineDelta of 0 places no age limit on offline passes.
            if (!isOffline || actTime == 0)
                return;

            DateTime now = DateTimeExtensions.Now;

            double delta = (now - operationTime).TotalMinutes;

            // For example, with an operation at 10:00, now 10:45 and OfflineDelta 30, the delta of
            // 45 throws; a delta equal to the limit passes.
            if (delta > actTime)
            {
                throw new TerminateException(
                    string.Format("Период актуализации оффлайн прохода истек, время события {0}, текущее {1}, минут актуализации: {2}",
                                  operationTime, now, actTime), "Период актуализации оффлайн прохода истек",false);
            }
        }

        
    }
}
