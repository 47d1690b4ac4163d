/*
 * Checks a counted ticket's remaining uses before charging an amount. A ticket with no uses left
 * is marked inactive. A request for more than remains throws MaxTimesAchievedException, with log
 * and display texts built from the needed and remaining counts and the ticket type name.
 */
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Core.Properties;

namespace Belvinix.Core.Transaction.Terminators
{
    public class MaxTimeTerminator
    {
        private static MaxTimesAchievedException GetMaxTimesAchievedException(decimal neededAmount, CountTicket ticket)
        {
            string exceptionMsg = string.Format(Resources.MaxTimeTerminator_GetMaxTimesAchievedException_LessTimesFormat, neededAmount, ticket.Amount);
            string displayMessage = string.Format(Resources.MaxTimeTerminator_MaxTimesDisplatFormat, ticket.TicketType.Name, neededAmount, ticket.Amount);
            return new MaxTimesAchievedException(exceptionMsg, displayMessage);
        }


        /// <summary>
        /// Проверяет количество оставшихся списаний на билете. Если остаток не больше нуля, деактивирует билет;
        /// если остаток меньше требуемого, кидает исключение
        /// </summary>
        public static void Check(CountTicket ticket, decimal amount)
        {
            bool moreThanNeeded = ticket.Amount >= amount;
            bool lessOrEqualZero = ticket.Amount <= decimal.Zero;
            // IsActive is set before the throw, so it stays changed even when Check fails. For
            // example, Amount 0 with amount 1 deactivates and throws, while Amount 2 with amount 2
            // passes and leaves the ticket active.
            if (lessOrEqualZero)
            {
                ticket.IsActive = false;
            }

            if (!moreThanNeeded)
            {
                throw GetMaxTimesAchievedException(amount, ticket);
            }
        }
    }
}
