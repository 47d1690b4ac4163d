/*
 * Decides and performs a client's pass through a facility at a service point by trying the
 * client's active payment means in a fixed order. CanPass only decides: it tries abonements, then
 * count tickets, and reports the first one whose Decide call does not throw. DoPass also sells: it
 * tries bookings first, then abonements and count tickets, deciding and then selling for each. In
 * both methods an exception from one payment means just moves on to the next. When none succeeds
 * the result is false, with a message naming the client and the facility.
 */
using System;
using System.Linq;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Composite.Stirrup.Determination;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Composite.Stirrup.AllInOne;
using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Core.Composite.Stirrup;
using BLToolkit.Data.Linq;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Helpers;

namespace Belvinix.Core.Controllers.Helpers
{
    public static class PassHelper
    {
		public static bool CanPass(SuperAccount client, ServicePoint servicePoint, FacilityType facility, DateTime operationTime, out AccountStock paymean, out string message)
		{
			//Находим подходящие абонементы клиента
			var clientAbonements = client.FindAll<Abonement>().Where(a => a.IsActive);
			// These filters are lazy, so IsActive is evaluated only when each loop enumerates
			// them.
			var clientCountTickets = client.FindAll<CountTicket>().Where(a => a.IsActive);
			var clientBookings = client.FindAll<BookingAccountStock>().Where(a => a.IsActive);

			message = string.Empty;
			paymean = null;

			// The facility type is first resolved to the service point's Facility. If it is
			// missing, message explains why and no payment means is tried.
			Facility spFacility;
			if(!GetSpFacility(servicePoint, facility, out spFacility, ref message))
			{
				return false;
			}

			// One TransactionStack is passed by ref to each Decide attempt in turn.
			TransactionStack transactionStack = null;
			foreach (var abm in clientAbonements)
			{
				// Any exception from Decide means this abonement cannot pay. The first success
				// sets paymean and the display message and returns true.
				try
				{
					var decideRes = DecideFacilityForAbonement.Decide(servicePoint, client, spFacility, abm, operationTime, false, true, ref transactionStack);
					paymean = abm;
					message = decideRes.MessageToDisplay;
					return true;
				}
				catch (Exception)
				{
				}
			}

			foreach (var ct in clientCountTickets)
			{
				try
				{
					var decideRes = DecideFacilityForTicket.Decide(servicePoint, client, spFacility, ct, operationTime, false, true, ref transactionStack);
					paymean = ct;
					message = decideRes.MessageToDisplay;
					return true;
				}
				catch (Exception)
				{
				}
			}

			message = string.Format("У клиента {0} нет оплаты для услуги {1}", client.ClientFriendlyName, facility.Name);
			return false;
		}

		/// <summary>
		/// Looks up the service point's Facility whose primary property is the given facility type.
		/// A null result sets a not-found message and returns false.
		/// </summary>
		private static bool GetSpFacility(ServicePoint servicePoint, FacilityType facility, out Facility spFacility, ref string message)
		{
			spFacility = AccountStockHelper.FindAccountStockWithPrimaryProperty<Facility>(servicePoint, facility);
			if(spFacility == null)
			{
				message = MessageHelper.NoFacilityForServivePoint(facility.Name, servicePoint.Name);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Проход для <see cref="DoPass"/>
		/// </summary>
		/// <param name="client">Клиент</param>
		/// <param name="servicePoint">Точка обслуживания где произошел проход</param>
		/// <param name="facility">Услуга в зоне которово сработал контроллер</param>
		/// <param name="place">Точка со сканнером. Можно брать из сервера</param>
		/// <param name="paymean">Средство оплаты с использованием которого прошли</param>
		/// <returns>true if can Pass</returns>
		public static bool DoPass(SuperAccount client, ServicePoint servicePoint, FacilityType facility, DateTime operationTime, Geography place, out AccountStock paymean, out string message)
		{
			//1. Собираем инфо о средствах оплаты
			var clientBookings = client.FindAll<BookingAccountStock>().Where(a => a.IsActive);
			var clientAbonements = client.FindAll<Abonement>().Where(a => a.IsActive);
			var clientCountTickets = client.FindAll<CountTicket>().Where(a => a.IsActive);

			paymean = null;
			message = string.Empty;

			Facility spFacility;
			if(!GetSpFacility(servicePoint, facility, out spFacility, ref message))
			{
				return false;
			}
			
			// Shared by the booking, abonement and count-ticket attempts. The abonement and ticket
			// attempts reset it to null after Decide so each sale starts on a fresh stack.
			TransactionStack transactionStack = null;
			var bookingTransferCotroller = new BookingTransferController();

			foreach (var booking in clientBookings)
			{
				try
				{
					var bookingT1Id = booking.Id;
					// Reads the booking's activity schedule from the database by id. First throws
					// when no row matches, and the catch below then moves on to the next booking.
					var activitySchedule = StockDataAccess<BookingAccountStock, BookingAccountStockAccessor>.CreateTable().Where(_ => _.Id == bookingT1Id).Select(_ => _.ActivityBookingInfo.ActivitySchedule).First();
					var facilityTypeId = activitySchedule.Activity.Good.Id;
					var activityId = activitySchedule.ActivityId;

					var placeId = 0;
					// Finds a client booking for the same activity and good with a positive Amount
					// so its place can be passed on. Without one, placeId stays 0 and placeBooking
					// is null.
					var placeBooking = client.AccountStocks.OfType<BookingAccountStock>().FirstOrDefault((a) =>
						{
							var act = a.ActivityBookingInfo.ActivitySchedule.Activity;
							var isThisActivity = act.Id == activityId;
							var isFacilityForCurrentActivity = act.Good.Id == facilityTypeId;
							var isBookingActive = a.Amount > 0;
							
							return isThisActivity && isFacilityForCurrentActivity && isBookingActive;
						});

					if(placeBooking != null)
					{
						placeId = placeBooking.ActivityBookingInfo.Place.Id;
					}

					// Sells the facility against the booking and sets its booking info status to
					// Used.
					var indication = bookingTransferCotroller.SellFacilityForBooking(ref transactionStack, 
						servicePoint, client, operationTime, false, place, activityId, placeId, facilityTypeId, placeBooking, ActivityBookingInfoStatus.Used);
			
					paymean = booking;
					message = indication.MessageToDisplay;
					return true;
				}
				catch (Exception)
				{
				}
			}

			foreach (var abm in clientAbonements)
			{
				try
				{
					// Decide acts as a check: if it throws, Sell is never called for this
					// abonement.
					DecideFacilityForAbonement.Decide(servicePoint, client, spFacility, abm, operationTime, false, true, ref transactionStack);
					transactionStack = null;

					var indication = SellFacilityForAbonement.Sell(servicePoint, client, spFacility, abm, operationTime, false, place, ref transactionStack);
					paymean = abm;
					message = indication.MessageToDisplay;
					return true;
				}
				catch (Exception)
				{
				}
			}

			// Count tickets are tried last, with the same decide-then-sell pattern as abonements.
			foreach (var ct in clientCountTickets)
			{
				try
				{
					DecideFacilityForTicket.Decide(servicePoint, client, spFacility, ct, operationTime, false, true, ref transactionStack);
					transactionStack = null;
					var indication = SellFacilityForTicket.Sell(servicePoint, client, spFacility, ct, operationTime,
						false, place, ref transactionStack);
					paymean = ct;
					message = indication.MessageToDisplay;
					return true;
				}
				catch (Exception)
				{
				}
			}
			// Reached only when there are no bookings, abonements or count tickets, or when every
			// attempt threw.
			message = string.Format("У клиента {0} нет оплаты для услуги {1}", client.ClientFriendlyName, facility.Name);
			return false;
		}
    }
}
