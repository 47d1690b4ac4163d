/*
 * Works out how much of a client's time in a category can be paid from the client's abonements,
 * and checks planned abonement withdrawals against their balances. GetActiveAbonements picks the
 * abonements that apply at the start or the end of the interval. ProcessAbonements walks them in
 * order of start date, pricing the still uncovered tail of the interval through PriceManager and
 * charging each abonement either in full or for as many whole tariff steps as its balance allows.
 * CalcActivatedAbonements runs that calculation between TryActivateAbonements and
 * UndoActivateAbonements, so the activation lasts only for the calculation. CheckAbonements turns
 * a set of withdrawals into move descriptions and throws when one exceeds its abonement's balance.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.Transactions;
using Belvinix.Core.MeansOfPay.ServicePointActivities;
using Belvinix.Core.Tarifficators;
using Belvinix.Core.Transaction.Terminators;

#endregion

namespace Belvinix.Core.Controllers
{
    /// <summary>
    ///     Собственно AbonementController - класс для обработки абонементов.
    /// </summary>
    public static class AbonementController
    {
        /// <summary>
        ///     Processes the abonements for specified SuperAccount.
        /// </summary>
        /// <param name="client"> The client. </param>
        /// <param name="facility"> The facility. </param>
        /// <param name="from"> The start time. </param>
        /// <param name="to"> The end time. </param>
        /// <param name="operationTime"> The operation time. </param>
        /// <param name="endOfAbonementPayedTime"> The end time of the abonement payed. </param>
        /// <param name="substracts"> The substracts. </param>
        /// <param name="lastAbonement"> The last used abonement. </param>
        /// <param name="minutesPayed"> The minutes payed. </param>
        /// <param name="attendantAmount"> The attendant Amount. </param>
        /// <param name="timingScheduleTime"> расписание тюнинга цен </param>
        public static void ProcessAbonements(SuperAccount client, Category facility, DateTime from, DateTime to,
            DateTime operationTime, out DateTime endOfAbonementPayedTime,
            out Dictionary<Abonement, decimal> substracts, out Abonement lastAbonement, out decimal minutesPayed, out decimal attendantAmount, out TimingScheduleTime? timingScheduleTime)
        {
            // The arguments must be a non-null client account of type Client, a non-null category,
            // and an interval whose end is not before its start.
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }
            if (facility == null)
            {
                throw new ArgumentNullException("facility");
            }
            if (client.Type != SuperAccountType.Client)
            {
                throw new ArgumentException(Properties.Resources.Invalid_client, "client");
            }
            if (to < from)
            {
                throw new Exception(string.Format("{0} {1:o}-{2:o}= {3}",
                    Properties.Resources.EndTime_less_then_StartTime, to, from, to - from));
            }
            DateTime __from = from;
            DateTime __to = to;

            substracts = new Dictionary<Abonement, decimal>();
            lastAbonement = null;
            timingScheduleTime = default(TimingScheduleTime?);

            // offset is the end of the time already paid. It starts at the interval start and
            // moves forward as abonements cover time. Its distance from __from is passed to
            // pricing, so each abonement is priced only for the uncovered remainder.
            DateTime offset = __from;

            // The list is ordered by Start, so abonements that start earlier are charged first.
            var abonements = GetActiveAbonements(client, from, to);

            decimal minutes = 0;

            var pricing = PriceManager.Instance;

            // The pass limit is checked only when the facility is a PaidZone. Other categories
            // skip that check.
            bool paidZones = facility is PaidZone;

            attendantAmount = 0;

            foreach (var abonement in abonements)
            {
                // Abonements with a negative balance are skipped and charged nothing.
                if (abonement.Amount < 0)
                {
                    continue;
                }

                if (paidZones == false || PassLimitTerminator.CheckPassLimit(abonement, false, from))
                {
                    var timeOffset = offset - __from;

                    var priceContext = InitPriceContextActivity.InitPriceContext(client, __from, to, 0, facility, abonement.AbonementType,
                        timeOffset, true, operationTime);
                    // __to takes the end chosen by the price context. This is the end that the
                    // offset is compared with after each abonement.
                    __to = priceContext.To;
                    priceContext.PayMeanMethods = new[] { BookingPayMethod.AbonementMoney, BookingPayMethod.Robot };

                    // A PriceManagerException from pricing or from the steps below is swallowed.
                    // The loop then moves on to the next abonement, but anything already recorded
                    // for this abonement is kept.
                    try
                    {
                        var priceStack = pricing.Calculate(priceContext);

                        if (!priceStack.Allow)
                        {
                            continue;
                        }

                        // attendantAmount is overwritten for each abonement whose pricing is
                        // allowed. It ends as the largest detail value of the last such abonement.
                        attendantAmount = priceStack.Details.Max(a => a.AttendantAmount);

                        // The balance covers the whole remainder. The abonement is charged the
                        // full price, the offset jumps to __to, and the check below ends the loop.
                        if (priceStack.Amount <= abonement.Amount)
                        {
                            offset = __to;
                            substracts[abonement] = priceStack.Amount;
                            lastAbonement = abonement;
                            timingScheduleTime = priceStack.TimingScheduleTime;
                            minutes += priceStack.Count;
                        }
                        else
                        {
                            decimal payedInterval = 0;
                            decimal payedAmount = 0;

                            // Details with a zero count carry a charge but no time. Their sum must
                            // be paid before any timed detail. If the balance cannot cover it,
                            // this abonement is skipped entirely.
                            decimal wayToTheTurnback = 0;

                            foreach (var orderDetail in priceStack.Details)
                            {
                                if (orderDetail.Count < 0)
                                {
                                    throw new Exception("Ошибочный результат расчёта по тарифу");
                                }

                                // A negative count has already thrown, so only zero-count details
                                // reach this branch.
                                if (orderDetail.Count <= 0)
                                {
                                    wayToTheTurnback += orderDetail.Amount;
                                }
                            }

                            if (wayToTheTurnback <= abonement.Amount)
                            {
                                payedAmount += wayToTheTurnback;
                            }
                            else
                            {
                                continue;
                            }

                            // In the second pass, timed details are taken in order, and each is
                            // added whole while the running total stays within the balance.
                            foreach (var orderDetail in priceStack.Details)
                            {
                                if (orderDetail.Count == 0)
                                {
                                    continue;
                                }

                                var modMinutes = orderDetail.Count;
                                var amount = orderDetail.Amount;

                                // When a detail does not fit, only whole steps of its price item
                                // are bought. Example: balance 100, already paid 30, step price 25
                                // and step 15 minutes. Floor(70/25) gives 2 steps, so 50 is added
                                // and 30 minutes are covered.
                                if (payedAmount + amount > abonement.Amount)
                                    //сумма слишком большая - берём по кр мере для округ гор
                                {
                                    // A detail without an interval cannot be split into steps, so
                                    // the pass stops at that detail.
                                    if (modMinutes == 0 || orderDetail.Interval == null)
                                    {
                                        break;
                                    }

                                    var step = orderDetail.Interval.Step;

                                    var stepPrice = orderDetail.PriceItem.Amount;

                                    var amountRemain = abonement.Amount - payedAmount;

                                    var stepsRemain = Math.Floor(amountRemain/stepPrice);
                                    var addAmount = stepsRemain*stepPrice;

                                    payedInterval += stepsRemain*step;

                                    payedAmount += addAmount;
                                    break;
                                }

                                payedInterval += modMinutes;
                                payedAmount += amount;

                                // Whole details are added only when they fit, so the total can
                                // never exceed the balance here. An exact match stops the pass.
                                if (payedAmount > abonement.Amount)
                                {
                                    throw new Exception("alg err A");
                                }
                                if (payedAmount == abonement.Amount)
                                {
                                    break;
                                }
                            }

                            // If no time was bought, nothing is recorded for this abonement and
                            // the offset stays put, even if zero-count charges were affordable.
                            if (payedInterval == 0)
                            {
                                continue;
                            }

                            // The offset advances by the minutes actually covered by this
                            // abonement.
                            offset += TimeSpan.FromMinutes((double)payedInterval);

                            if (payedAmount > 0)
                            {
                                substracts[abonement] = payedAmount;
                                lastAbonement = abonement;
                                timingScheduleTime = priceStack.TimingScheduleTime;
                                minutes += payedInterval;
                            }
                        }

                        // The covered time must never pass the priced end. Reaching it exactly
                        // means the whole interval is paid, and the remaining abonements are not
                        // touched.
                        if (offset > __to)
                        {
                            throw new Exception("Ошибочный результат расчёта по тарифу (2)");
                        }

                        if (offset == __to)
                        {
                            break;
                        }
                    }
                    catch (PriceManagerException)
                    {
                    }
                }
            }

            // If no abonement paid anything, the end of paid time stays at from and the minutes
            // stay 0.
            endOfAbonementPayedTime = offset;
            minutesPayed = minutes;
        }

        /// <summary>
        ///     Gets the active abonements.
        /// </summary>
        /// <param name="client"> The client. </param>
        /// <param name="from"> The from. </param>
        /// <param name="to"> The to. </param>
        /// <returns> </returns>
        public static List<Abonement> GetActiveAbonements(SuperAccount client, DateTime from, DateTime to)
        {
            var abonements = client.FindAll<Abonement>();

            // An abonement qualifies if its time pattern applies, it is active, and it is valid at
            // either end of the interval. The ones that start earlier come first.
            abonements =
                abonements.Where(
                    ab => ab.IsTimePatternApplied && ((ab.IsValidForDate(to) || (ab.IsValidForDate(from)))
                           && ab.IsActive))
                    .OrderBy(ab => ab.Start)
                    .ToList();

            return abonements;
        }

        /// <summary>
        /// Проверяет списываемые абонементы и при превышение выбрасывает исключения
        /// </summary>
        /// <param name="client"></param>
        /// <param name="sp"></param>
        /// <param name="uncheckedSubstracts"></param>
        /// <returns></returns>
        public static List<AbonementMoveDesc> CheckAbonements(SuperAccount client,
            ServicePoint sp,
            Dictionary<Abonement, decimal> uncheckedSubstracts)
        {
            List<AbonementMoveDesc> res = new List<AbonementMoveDesc>();

            // A null or empty set of withdrawals gives an empty list without looking at the
            // client.
            if (uncheckedSubstracts == null || uncheckedSubstracts.Count == 0)
            {
                return res;
            }

            //проверять лимит будем при переносе абон - иначе много где надо добавлять его списание

            foreach (AccountStock stock in client.AccountStocks)
            {
                // Only the client's own stocks that are abonements are matched. Dictionary entries
                // for other abonements are ignored.
                var abonement = stock as Abonement;
                if (abonement != null)
                {
                    decimal moneySubstracted;

                    if (uncheckedSubstracts.TryGetValue(abonement, out moneySubstracted))
                    {
                        // A withdrawal larger than the balance stops the whole check with the
                        // exception built by MoneyEnoughTerminator. A withdrawal equal to the
                        // balance passes.
                        if (moneySubstracted > abonement.Amount)
                        {
                            var ex = MoneyEnoughTerminator.GetMoneyNotEnoughException(Belvinix.Core.Properties.Resources.AbonementController_CheckAbonements_abonement,
                                abonement, abonement.Amount, moneySubstracted, moneySubstracted, 0);
                            throw ex;
                        }
                        else
                        {
                            // Each accepted withdrawal becomes a move from the client's abonement
                            // with no organization abonement set.
                            AbonementMoveDesc description = new AbonementMoveDesc
                            {
                                Amount = moneySubstracted, ClientAbonement = abonement, OrgAbonement = null
                            };
                            res.Add(description);
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Holds the outcome of CalcActivatedAbonements: where paid time ends, the amount per
        /// abonement, the last abonement charged, the minutes and time covered, the category for
        /// paying the rest with money, and whether the whole interval is covered.
        /// </summary>
        public class CalcActivatedAbonementsResult
        {
            public DateTime PayedEnd;
            public Dictionary<Abonement, decimal> Substracts;
            public Abonement Last;

            public decimal Minutes;
            public TimeSpan PaidTime;

            public Category GoodForMoneyAfterpayment;

            public bool IsFullyPayed;
        }
       

        /// <summary>
        ///     Calculates the available time - от фасилижа
        /// </summary>
        /// <param name="client"> The client. </param>
        /// <param name="categ"> The категория. </param>
        /// <param name="from"> The from. </param>
        /// <param name="to"> The to. </param>
        /// <param name="operationTime"> The operation time. </param>
        /// <param name="timingScheduleTime"> расписание тюнинга цен </param>
        /// <returns> </returns>
        public static CalcActivatedAbonementsResult CalcActivatedAbonements(SuperAccount client,
            Category categ, DateTime from, DateTime to, DateTime operationTime, out TimingScheduleTime? timingScheduleTime)
        {
            // The activation is temporary. The finally block undoes it even when ProcessAbonements
            // throws.
            var activated = TryActivateAbonements(client, from, to);

            try
            {
                DateTime payedEnd;

                Dictionary<Abonement, decimal> substracts;

                Abonement last;
                decimal minutes;

                // The attendant amount from ProcessAbonements is discarded here.
                ProcessAbonements(client, categ, from, to, operationTime, out payedEnd,
                    out substracts, out last, out minutes, out _,  out timingScheduleTime);

                var payedspan = payedEnd - from;

                // The rest of the time is priced in the last charged abonement's type, or in the
                // requested category when no abonement paid anything.
                Category categoryForMoneyAfterpayment = last == null ? categ : last.AbonementType;

                return new CalcActivatedAbonementsResult
                {
                    Last = last,
                    Minutes = minutes,
                    PayedEnd = payedEnd,
                    Substracts = substracts,
                    PaidTime = payedspan,
                    GoodForMoneyAfterpayment = categoryForMoneyAfterpayment,
                    IsFullyPayed = from + payedspan >= to
                };
            }
            finally
            {
                UndoActivateAbonements(activated);
            }
        }

        /// <summary>
        ///     Undoes the activate abonements.
        /// </summary>
        /// <param name="abonements"> The abonements. </param>
        public static void UndoActivateAbonements(List<Abonement> abonements)
        {
            foreach (var abonement in abonements)
            {
                abonement.UndoActivate();
            }
        }

        /// <summary>
        ///     Пытается активировать
        /// </summary>
        /// <param name="client"> The client. </param>
        /// <param name="from"> The from. </param>
        /// <param name="to"> The to. </param>
        /// <returns> </returns>
        public static List<Abonement> TryActivateAbonements(SuperAccount client, DateTime from, DateTime to)
        {
            // The initial capacity only sizes the list. It does not limit how many abonements are
            // collected.
            var abonements = new List<Abonement>(client.AccountStocks.Count/2);

            for (int i = 0; i < client.AccountStocks.Count; i++)
            {
                if (client[i] is Abonement ab)
                {
                    // Activation is tried for the interval start first. If the abonement is then
                    // not valid at the start, it is reset and activated for the end instead.
                    ab.TryActivate(false, from);

                    if (!ab.IsValidForDate(from))
                    {
                        ab.UndoActivate();
                        ab.TryActivate(false, to);
                    }

                    // Every abonement is returned whether or not activation succeeded, so
                    // UndoActivateAbonements resets all of them.
                    abonements.Add(ab);
                }
            }
            return abonements;
        }
    }
}
