/*
 * Builds a new abonement instance of the given type, amount and owner, and copies any timing
 * schedules into it. It queues nothing itself; AbonementTypeMoveActivity activates the abonement
 * and queues it.
 */
namespace Belvinix.Core.MeansOfPay.ServicePointActivities
{
    using Belvinix.Core.Data.Model.Abonements;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    public class CreateAbonementActivity
    {
        public static Abonement Create(AbonementType abonementType, decimal abonementAmount, SuperAccount destSuperAccount, System.Collections.Generic.List<TimingSchedule> timingSchedules)
        {
            Abonement abonement = Stock.CreateInstance<Abonement>();
            abonement.AbonementType = abonementType;
            abonement.Amount = abonementAmount;
            abonement.Owner = destSuperAccount;
            // A null or empty schedule list leaves the abonement's schedule as created.
            if ((timingSchedules != null) && (timingSchedules.Count > 0))
            {
                abonement.Schedule.AddRange(timingSchedules);
            }
            return abonement;
        }
    }
}
