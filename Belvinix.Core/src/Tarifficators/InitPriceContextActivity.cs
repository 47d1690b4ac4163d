/*
 * Builds the PriceContext for a tariff calculation over a period. It checks that a start is set
 * and is not after the end, and asks PriceManager for a context with the day type of the start. It
 * then overwrites the context end with the boosted end and sets the time stop and shift values.
 * GetEndTimeWithBoost stretches the period by TimeTariffActivity.DemoTimeBoost, so a boost setting
 * makes short real intervals price as longer ones.
 */
using System;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Properties;

namespace Belvinix.Core.Tarifficators
{
    public class InitPriceContextActivity
    {
        public static PriceContext InitPriceContext(SuperAccount client, DateTime start, DateTime end, decimal count, Category good, PayMean payMean,
            TimeSpan shift, bool useStops, DateTime time)
        {
            // An unset start (DateTime default) is rejected, because the day type and the boosted
            // end are both derived from it.
            if (start == default(DateTime))
                throw new InvalidOperationException("Не установлено время начала периода для расчёта по тарифу");

            // A start equal to the end passes, giving a zero-length period.
            if (start > end)
                throw new InvalidOperationException("Время окончания периода для расчёта по тарифу больше времени начала периода");

            PriceManager m = PriceManager.Instance;
            // A null payMean falls back to SkiObjectsHelper.Currency, and the day type is taken
            // from the start date only.
            var context = m.InitPriceContext(good, payMean ?? SkiObjectsHelper.Currency, SkiObjectsHelper.DayTypeByDate(start), count,
                                             start, end, time, client, useStops);

            // Ускорим время, если оно предусмотрено настройкой
            DateTime endWithBoost = GetEndTimeWithBoost(start, end);
            // The To value set by the manager is replaced; with no boost it is the same end.
            context.To = endWithBoost;

            context.UseTimeStops = useStops;
            context.FromShift = shift;

            return context;
        }

        public static DateTime GetEndTimeWithBoost(DateTime start, DateTime end)
        {
            DateTime endWithBoost;
            // Boost values of 0 or 1 leave the end unchanged. For example, 10:00 to 10:30 with a
            // boost of 4 gives 30 * 4 = 120 minutes, so the end becomes 12:00.
            if (TimeTariffActivity.DemoTimeBoost > 1)
            {
                // Ускоряем время - магия!
                double minutesToAdd = (end - start).TotalMinutes * TimeTariffActivity.DemoTimeBoost;
                try {
                    endWithBoost = start.AddMinutes(minutesToAdd);    
                } catch (ArgumentOutOfRangeException ex) {
                    throw new InvalidOperationException("Не удаётся расчитать стоимость по тарифу - слишком большой промежуток времени. Проверьте настройку \"Ускорение времени\"", ex);
                }
                
            }
            else
            {
                endWithBoost = end;
            }
            return endWithBoost;
        }
    }
}
