/*
 * Builds a new count ticket of the given type for the client. Its amount starts at the type's
 * MaxTimes, so a type with MaxTimes 10 gives a ticket with amount 10.
 */
namespace Belvinix.Core.MeansOfPay.ServicePointActivities
{
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.Ticket;
    public class CreateTicketActivity
    {
        public static CountTicket Create(CountTicketType countTicketType, SuperAccount client, System.Collections.Generic.List<TimingSchedule> timingSchedules)
        {
            CountTicket ticket = Stock.CreateInstance<CountTicket>();
            ticket.TicketType = countTicketType;
            ticket.Owner = client;
            ticket.Amount = countTicketType.MaxTimes;
            // A null or empty schedule list is skipped.
            if ((timingSchedules != null) && (timingSchedules.Count > 0))
            {
                ticket.Schedule.AddRange(timingSchedules);
            }
            return ticket;
        }
    }
}
