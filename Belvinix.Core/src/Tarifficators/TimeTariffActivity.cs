/*
 * Calculates a time-based tariff for a good over a period. It builds the context through
 * InitPriceContextActivity, adds the optional schedule time, booking pay methods and place type,
 * and runs PriceManager.Calculate. A result the tariff does not allow throws
 * PriceManagerException, unless the caller turns that off.
 */
using System;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Properties;
using Belvinix.Common;
using Belvinix.Common.Misc;

namespace Belvinix.Core.Tarifficators
{
    public class TimeTariffActivity
    {
        /// <summary>
        /// A static value shared by every calculation in the process; it is read by
        /// InitPriceContextActivity.GetEndTimeWithBoost, and values up to 1 mean no boost.
        /// </summary>
        public static int DemoTimeBoost { get; set; }

        public static void Calculate(SuperAccount client,
            Category good,
            PayMean payMean,
            DateTime start, DateTime end,
            TimeSpan shift,
            out PriceContext pc, out PriceStack ps,
            DateTime operationTime,
            TimingScheduleTime? timingScheduleTime = null,
            bool throwPriceManagerException = true,
            System.Collections.Generic.IEnumerable<BookingPayMethod> payMethods = null,
            int? placetypeId = null)
        {
            if (good == null)
                throw new ArgumentNullException("good");

            // Count is passed as 0 and time stops are always on for time tariffs.
            pc = InitPriceContextActivity.InitPriceContext(client, start, end, 0, good, payMean, shift, true, operationTime);
            pc.TimingScheduleTime = timingScheduleTime;
            pc.PayMeanMethods = payMethods;
            pc.PlaceTypeId = placetypeId;
            ps = PriceManager.Instance.Calculate(pc);

            // When throwPriceManagerException is false, a disallowed result is still returned
            // through ps with Allow false, and the caller must check it.
            if (!ps.Allow & throwPriceManagerException)
            {
                throw new PriceManagerException(Resources.DenaidByTariff);
            }
        }
    }
}
