/*
 * Guards for selling a booked facility or a place. Each method checks its inputs with
 * Contract.Requires and throws the given exception type on the first failed condition.
 * AssertDecideSellFacilityParameters also hands back the booking's owner and schedule through out
 * parameters.
 */
using System;

using Belvinix.Common;
using Belvinix.Common.Misc;

using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;

using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.PlaceBooking;


namespace Belvinix.Core.Data.Access.Helpers
{
	public static class BookingContract
	{
		public static void AssertDecideSellFacilityParameters(ServicePoint checkPoint, BookingAccountStock bookingStock,
			out SuperAccount client, out ActivitySchedule schedule)
		{
			// A missing service point or booking raises TerminateException, while a bad schedule,
			// activity or owner raises argument exceptions.
			Contract.Requires<TerminateException>(null != checkPoint, "Не задана точка обслуживания", true);

			const string NoBookingMessage = "Не найдено брони для оплаты";
			const string NoBookingTitle = "Не найдено брони";
			Contract.Requires<TerminateException>((null != bookingStock) &&
				bookingStock.IsCommitted, NoBookingMessage, NoBookingTitle, true);

			// The booking info must exist and have status OK before its schedule is read.
			ActivityBookingInfo bInfo = bookingStock.ActivityBookingInfo;
			Contract.Requires<TerminateException>((null != bInfo) &&
				(ActivityBookingInfoStatus.OK == bInfo.BookingStatus),
				NoBookingMessage, NoBookingTitle, true);

			schedule = bInfo.ActivitySchedule;
			Contract.Requires<ArgumentException>(
				(null != schedule) && schedule.IsCommitted, "Неверно задано расписание");
			Activity activity = schedule.Activity;
			Contract.Requires<ArgumentException>(
				(null != activity) && activity.IsCommitted, "Неверно задано мероприятие");

			client = bookingStock.Owner;
			Contract.Requires<ArgumentNullException>(null != client, "Не задан владелец брони");
		}

		/// <summary>
		/// Returns true whenever it returns at all, because every failure throws.
		/// </summary>
		public static bool AssertDecideSellBookingParameters(ActivitySchedule schedule, 
			DateTime operationTime, Place place, decimal quantity)
		{
			Contract.Requires<ArgumentException>(
				(null != place) && place.IsCommitted, "Не задано место для продажи");
			Contract.Requires<ArgumentException>(
				(null != schedule) && schedule.IsCommitted, "Не задано расписание");
			// An unset (default) DateTime is rejected, and quantity must be strictly above zero.
			Contract.Requires<ArgumentException>(
				default(DateTime) != operationTime, "Не задано время выполнения операции");
			Contract.Requires<ArgumentException>(
				quantity > decimal.Zero, "Нужно бронировать количество большее нуля");
			return true;
		}

		public static void IsCommited(Stock stock)
		{
			// The message carries the runtime type name, for example "Place: Id == 0" for an
			// uncommitted Place.
			Contract.Requires<ArgumentNullException>(null != stock, "stock");
			Contract.Requires<ArgumentException>(stock.IsCommitted,
				string.Format("{0}: Id == 0", stock.GetType().Name));
		}
	}


}
