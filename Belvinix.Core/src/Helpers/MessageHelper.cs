/*
 * Builds the text shown to users on passes, payments, bookings, zone visits and info terminals by
 * filling message templates chosen by MessageType. Each public method collects its arguments,
 * sometimes derives remainders such as balance minus payment, and hands them to SafeFormat.
 * SafeFormat tries the configured templates first and falls back to built-in defaults if
 * formatting fails. The position of each argument is the contract with the template, so reordering
 * values in a call changes which placeholder receives which value.
 */
using System.Text;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Core.Data.Model.Transactions;
using Belvinix.Core.Helpers;
using BLToolkit.EditableObjects;
using System;
using System.Configuration;
using System.Linq;

namespace Belvinix.Core.Helpers
{
    public static class MessageHelper
    {
		/// <summary>
		/// Built-in default templates, created once in the static constructor and used only as the
		/// fallback in SafeFormat.
		/// </summary>
		private static PassMessages D { get; set; }
		/// <summary>
		/// Configured templates read from the global configuration on each access; an empty message
		/// collection triggers a reset of the global configuration before it is read again, so a
		/// configuration that loaded no messages gets one more attempt.
		/// </summary>
		private static PassMessages M{get {
		    if (Belvinix.Common.Misc.Configuration<GlobalConfiguration, EmptyConfig>.Global.PassMessages.Messages.Count == 0) {
		        Configuration<GlobalConfiguration, EmptyConfig>.ResetGlobal();
		    }
            return Belvinix.Common.Misc.Configuration<GlobalConfiguration, EmptyConfig>.Global.PassMessages;
		    }}
		/// <summary>
		/// Runs once before first use; the defaults are filled here so the fallback does not come
		/// from the configuration.
		/// </summary>
		static MessageHelper()
		{
			D = EditableObject<PassMessages>.CreateInstance();
			D.FillDefaultMessages();
		}

        /// <summary>
        /// Formats the configured template for the type and trims trailing whitespace. Any
        /// exception, such as a missing template or a placeholder index beyond the arguments (a
        /// template using {3} given two values throws FormatException), switches to the default
        /// template, whose output is not trimmed; if that format also fails, the exception reaches
        /// the caller.
        /// </summary>
        private static string SafeFormat(MessageType type, params object[] param)
        {
            try
            {
                return string.Format(M.Get(type), param).TrimEnd();
            }
            catch
            {
                return string.Format(D.Get(type), param);
            }
        }
        public static string InactiveMessage(Category payMean)
        {
            return SafeFormat(MessageType.InActMessage, payMean.Name);
        }

        public static string NoTariff(Category good, Category payMean)
        {
            string goodName = good.Name;
            return SafeFormat(MessageType.NoTariff,goodName, payMean.Name);
        }

        public static string DeniedByTariff(Category good, PayMean payMean)
        {
            return SafeFormat(
                MessageType.DeniedByTariif, good.Name, payMean.Name);
        }

        /// <summary>
        /// Extension method; round is passed as the second argument as is, with no rounding done
        /// here.
        /// </summary>
        public static string Abonement15Min(this AbonementType abonementType, double round)
        {
            return SafeFormat(MessageType.Abonement15Min, abonementType.Name, round);
        }

        public static string AbonementToday(this Abonement abonement)
        {
            return SafeFormat(
                MessageType.AbonementToday, abonement.AbonementType.Name, abonement.End);
        }
        public static string Abonement(this Abonement abonement)
        {
            return SafeFormat(
                MessageType.Abonement, abonement.AbonementType.Name, abonement.End);
        }
        public static string AbonementLimitedToday(this Abonement abonement, DateTime end)
        {
            return SafeFormat(
                MessageType.AbonementLimitedToday, abonement.AbonementType.Name, abonement.PassesLeft, end);
        }
        public static string AbonementLimited(this Abonement abonement, DateTime end)
        {
            return SafeFormat(
                MessageType.AbonementLimited, abonement.AbonementType.Name, abonement.PassesLeft, end);
        }

        public static string TicketLastTime(this CountTicketType cct)
        {
            return SafeFormat(
                MessageType.TicketLastTime, cct.Name);
        }

        /// <summary>
        /// Placeholders receive the ticket type name, then totalAmount, then the ticket's own
        /// Amount.
        /// </summary>
        public static string Ticket(this CountTicket countTicket, decimal totalAmount)
        {
            return SafeFormat(
                MessageType.Ticket, countTicket.TicketType.Name, totalAmount, countTicket.Amount);
        }
        public static string MoneyOverdraft()
        {
            return SafeFormat(
                MessageType.MoneyOverdraft);
        }

        public static string MoneyDeposit()
        {
            return SafeFormat(MessageType.MoneyDeposit);
        }

        /// <summary>
        /// The remaining balance is derived, not passed in: having 100 and paying 30 gives 70 as
        /// the third argument, and moneyName goes fourth. A payment above the balance yields a
        /// negative remainder.
        /// </summary>
        public static string MoneyPay(decimal clientMoneyAmount, decimal moneyAmountToPay, string moneyName)
        {
            decimal clientMoneyAmountLeft = clientMoneyAmount - moneyAmountToPay;
            return SafeFormat(
                MessageType.MoneyPay, clientMoneyAmount, moneyAmountToPay, clientMoneyAmountLeft, moneyName);
        }

	    /// <summary>
	    /// An open-ended schedule (no To) is described from its start only; otherwise as a period,
	    /// and the chosen timing text becomes the second argument.
	    /// </summary>
	    public static string BookingPay(ActivitySchedule schedule, Place place)
	    {
	        string timing;
            if (schedule.To == null) {
                timing = BookingPayFrom(schedule.From);
            } else {
                timing = BookingPayPeriod(schedule.From, schedule.To.Value);
            }

	        return SafeFormat(MessageType.BookingPay, schedule.Activity.Name, timing, place.Name);
	    }

        public static string BookingPayPeriod(DateTime from, DateTime to)
	    {
            // The today variant needs both ends on the same date and that date to be the local
            // current date: 10:00 to 12:00 today qualifies, but today to tomorrow, or a same-day
            // booking next week, uses the general template.
            if (from.Date == to.Date && from.Date == DateTime.Today) {
	            return SafeFormat(MessageType.BookingPayPeriodToday, from, to);
	        }

            return SafeFormat(MessageType.BookingPayPeriod, from, to);
	    }

        public static string BookingPayFrom(DateTime dateTime)
	    {
            // Compared against the local date from DateTime.Today, so the today wording depends on
            // the machine clock.
            if (dateTime.Date == DateTime.Today) {
                return SafeFormat(MessageType.BookingPayFromToday, dateTime);
	        }

            return SafeFormat(MessageType.BookingPayFrom, dateTime);
	    }

        /// <summary>
        /// The bonus remainder is balance minus payment, e.g. 50 bonus held and 20 spent gives 30
        /// as the third argument.
        /// </summary>
        public static string BonusPay(decimal clientBonusAmount, decimal bonusAmountToPay)
        {
            var clientBonusAmountLeft = clientBonusAmount - bonusAmountToPay;
            return SafeFormat(MessageType.BonusPay, clientBonusAmount, bonusAmountToPay, clientBonusAmountLeft);
        }

        /// <summary>
        /// Argument order in the template: bonus to pay, money to pay, money name, bonus balance,
        /// money balance, bonus left, money left; both remainders are balance minus payment.
        /// </summary>
        public static string BonusMoneyPay(decimal bonusAmountToPay, decimal moneyAmountToPay, string moneyName,
            decimal clientBonusAmount, decimal clientMoneyAmount)
        {
            var clientBonusAmountLeft = clientBonusAmount - bonusAmountToPay;
            var clientMoneyAmountLeft = clientMoneyAmount - moneyAmountToPay;
            return SafeFormat(MessageType.BonusMoneyPay, bonusAmountToPay, moneyAmountToPay,
                moneyName, clientBonusAmount, clientMoneyAmount, clientBonusAmountLeft, clientMoneyAmountLeft);
        }

        public static string NoFacilityForServivePoint(string facilityName, string servivePointName)
        {
            return SafeFormat(MessageType.NoFacilityForServicePoint, facilityName, servivePointName);
        }

        public static string DefaultDeny()
        {
            return SafeFormat(MessageType.DefaultDeny);
        }

        public static string DefaultAccess()
        {
            return SafeFormat(MessageType.DefaultAccess);
        }

        public static string NoCard()
        {
            return SafeFormat(MessageType.NoCard);
        }

        /// <summary>
        /// All four values are passed through as given; nothing is derived here, unlike MoneyPay.
        /// </summary>
        public static string NotEnoughMoney(decimal moneyHave, decimal price, decimal moneyMastHave, decimal overdraft)
        {
            return SafeFormat(MessageType.NotEnoughMoney, moneyHave, price, moneyMastHave, overdraft);
        }

        /// <summary>
        /// The deposit line shows the money stock's category name, then its amount.
        /// </summary>
        public static string InfoDepositSubMessage(Money money)
        {
            return SafeFormat(MessageType.InfoDepositSubMessage, money.StockCategory.Name, money.Amount);
        }

        public static string InfoInZoneSubMessage1(SuperAccount client, DateTime now)
        {
            // Picks the earliest-entered visit among those with a positive amount, so visits with
            // zero amount are ignored; no such visit gives an empty string rather than a formatted
            // message.
            PaidZoneVisit paidZoneVisit =
                client.AccountStocks.OfType<PaidZoneVisit>().Where(a => a.Amount > 0).OrderBy(a => a.EnterTime).
                    FirstOrDefault();
            if (paidZoneVisit == null)
            {
                return string.Empty;
            }
            return SafeFormat(MessageType.InfoInZoneSubMessage1, 
                paidZoneVisit.StockCategory.Name, ReportsHelper.GetUserFriendlyDurationValue(now - paidZoneVisit.EnterTime));
        }

        public static string InfoInZoneSubMessage2(SuperAccount client, DateTime now)
        {
            // Same filtering and entry-time order as InfoInZoneSubMessage1, but every matching
            // visit is described.
            var visits = client.AccountStocks.OfType<PaidZoneVisit>().Where(a => a.Amount > 0).OrderBy(a => a.EnterTime).ToList();
            if (visits.Count == 0)
            {
                return string.Empty;
            }
            var result = new StringBuilder(64);
            foreach (PaidZoneVisit visit in visits)
            {
                // Each part is followed by a space so that parts are separated; for two visits the
                // text is "A B " at this point.
                result.AppendFormat("{0} ", SafeFormat(MessageType.InfoInZoneSubMessage2, visit.StockCategory.Name, 
                    ReportsHelper.GetUserFriendlyDurationValue(now - visit.EnterTime)));
            }
            // Removes just the one trailing space left by the last part, giving "A B".
            if (result.Length > 0)
            {
                result.Remove(result.Length - 1, 1);
            }
            return result.ToString();
        }

        /// <summary>
        /// The three sub-messages fill placeholders 0 to 2 in order; an empty string from the zone
        /// helpers leaves its slot blank.
        /// </summary>
        public static string Info(string depositSubMessage, string inzoneSubMessage1, string inzoneSubMessage2)
        {
            return SafeFormat(
                MessageType.Info, depositSubMessage, inzoneSubMessage1, inzoneSubMessage2);
	    }

        public static string BookingTariffDeny() {
            return SafeFormat(MessageType.BookingTariffDeny);
        }

        /// <summary>
        /// With an end time both bounds are formatted; without one a separate from-only template is
        /// used.
        /// </summary>
        public static string BookingNotInTime(DateTime fromTime, DateTime? to) {
            if (to.HasValue) {
                return SafeFormat(MessageType.BookingNotInTime, fromTime, to);
            }

            return SafeFormat(MessageType.BookingNotIntTimeFrom, fromTime);
        }

        public static string NoBooking() {
            return SafeFormat(MessageType.NoBooking);
        }

        public static string NoGoodForActivity(string activity) {
            return SafeFormat(MessageType.NoGoodForActivity, activity);
        }

        public static string WrongForActivity(string activity, string reservedPlace)
        {
            return SafeFormat(MessageType.WrongForActivity, activity, reservedPlace);
        }

        public static string NoActivity() {
            return SafeFormat(MessageType.NoActivity);
        }

        public static string BookingWrongActivity(string expectedActivity, string bookingActivity) {
            return SafeFormat(MessageType.BookingWrongActivity, expectedActivity, bookingActivity);
        }

        public static string BookingWrongGood(string activity, string bookingGood) {
            return SafeFormat(MessageType.BookingWrongGood, activity, bookingGood);
        }

        public static string WrongBookingStatus(string status) {
            return SafeFormat(MessageType.WrongBookingStatus, status);
        }

        public static string AlreadyInZone() {
            return SafeFormat(MessageType.AlreadyInZone);
        }

        public static string NotInZone() {
            return SafeFormat(MessageType.NotInZone);
        }

        public static string VisitDuration(string duration) {
            return SafeFormat(MessageType.VisitDuration, duration);
        }

        public static string PaidZoneWithoutPredicate(decimal moneyAmount)
        {
            return SafeFormat(
                MessageType.PaidZoneWithoutPredicate, moneyAmount);
        }

        /// <summary>
        /// Zone messages take an already formatted duration string and an amount; the More and
        /// plain variants differ only in which template the caller picks.
        /// </summary>
        public static string ZoneEnterLeftMore(string duration, decimal moneyAmount)
        {
            return SafeFormat(
                MessageType.ZoneEnterLeftMore, duration, moneyAmount);
        }

        public static string ZoneEnterLeft(string duration, decimal moneyAmount)
        {
            return SafeFormat(
                MessageType.ZoneEnterLeft, duration, moneyAmount);
        }

        public static string ZoneExitLeftMore(string duration, decimal moneyAmount)
        {
            return SafeFormat(
                MessageType.ZoneExitLeftMore, duration, moneyAmount);
        }

        public static string ZoneExitLeft(string duration, decimal moneyAmount)
        {
            return SafeFormat(
                MessageType.ZoneExitLeft, duration, moneyAmount);
        }

        public static string AttendantPass()
        {
            return SafeFormat(MessageType.AttendantPass);
        }

        public static string ZoneDeposit(decimal moneyAmount)
        {
            return SafeFormat(MessageType.ZoneDeposit, moneyAmount);
        }

        /// <summary>
        /// The remainder is client money minus the needed amount: 500 held and 120 needed gives 380
        /// as the third argument.
        /// </summary>
        public static string CantCloseAccountTooMuchMoney(decimal neededAmount, decimal clientMoneyAmount)
        {
            var clientMoneyAmountLeft = clientMoneyAmount - neededAmount;
            return SafeFormat(
                MessageType.CantCloseAccountTooMuchMoney, neededAmount, clientMoneyAmount, clientMoneyAmountLeft);
        }

        public static string SoftwareLicenseError(string message)
        {
            return SafeFormat(MessageType.SoftwareLicenseError, message);
        }

        public static string SoftwareLicenseNotEnoughPasses(string message)
        {
            return SafeFormat(MessageType.SoftwareLicenseNotEnoughPasses, message);
        }

        public static string InfoTerminalBalance(decimal moneyAmount)
        {
            return SafeFormat(MessageType.InfoTerminalBalance, moneyAmount);
        }

        /// <summary>
        /// The locker number is an int and is formatted by the template's own placeholder format.
        /// </summary>
        public static string InfoTerminalLockerNumber(int lockerNumber)
        {
            return SafeFormat(MessageType.InfoTerminalLockerNumber, lockerNumber);
        }

        public static string InfoTerminalBookingName(string name)
        {
            return SafeFormat(MessageType.InfoTerminalBookingName, name);
        }

        public static string InfoTerminalBookingTimes(string friendlyTimeFrom, string friendlyTimeTo)
        {
            return SafeFormat(MessageType.InfoTerminalBookingTimes, friendlyTimeFrom, friendlyTimeTo);
        }

        public static string InfoTerminalUpPay(decimal toPay)
        {
            return SafeFormat(MessageType.InfoTerminalUpPay, toPay);
        }
        

        /// <summary>
        /// The zone name and friendly duration arrive already formatted; the entry time is passed
        /// as a DateTime for the template to format.
        /// </summary>
        public static string InfoTerminalZoneInfo(string zoneName, string friendlyDuration, DateTime @from)
        {
            return SafeFormat(MessageType.InfoTerminalZoneInfo, zoneName, friendlyDuration, from);
        }

        public static string BeginClientTimeStop(DateTime passTime, string categoryName)
        {
            return SafeFormat(MessageType.BeginClientTimeStop, passTime, categoryName);
		}

        /// <summary>
        /// Arguments go in the order start, end, category name, duration, so formatting the
        /// duration is the caller's job.
        /// </summary>
        public static string EndClientTimeStop(DateTime from, DateTime to, string categoryName, string duration)
        {
            return SafeFormat(MessageType.EndClientTimeStop, from, to, categoryName, duration);
        }

        public static string NoTimeStopBegin()
        {
            return SafeFormat(MessageType.NoTimeStopBegin);
		}
    }
}
