/*
 * Works out the attendant amount for a client in a paid zone, as the largest AttendantAmount among
 * the tariff details priced at one instant. Money uses a null pay mean, while abonements take the
 * maximum over the types of the client's active abonements. A booking takes the amount from the
 * tariff selected by zone and booking category. A pricing failure counts as zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common.Misc;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.Tariffs;
using BLToolkit.Data;
using BLToolkit.DataAccess;

namespace Belvinix.Core.Composite.Stirrup.Determination.Helpers
{
	class PaidZoneAttendantHelper
	{
		internal static decimal AttendantAmount4Money(SuperAccount client, PaidZone zone, DateTime operationTime)
		{
			decimal result;

			// The result starts at zero, so a negative priced amount is clamped to zero.
			result = default(decimal);
			decimal premAttAmount = GetAttAmount(client, zone, operationTime, null);
			if (result < premAttAmount)
			{
				result = premAttAmount;
			}
			return result;
		}

		internal static decimal AttendantAmount4Abonements(SuperAccount client, PaidZone zone, DateTime operationTime)
		{
			var clientAbs = client.AccountStocks.OfType<Abonement>();
			// Only active abonements are considered, and with none the result is zero.
			IEnumerable<Abonement> abonements = clientAbs.Where(a => a.IsActive);

			decimal result = default(decimal);

			int typeId = 0;
			decimal premAttAmount = decimal.Zero;
			foreach (Abonement abonement in abonements)
			{
				PayMean payMean = abonement.AbonementType;
				// The price is recalculated only when the type differs from the previous one. For
				// example, types A, A, B need two pricing calls.
				if (payMean.Id != typeId)
				{
					premAttAmount = GetAttAmount(client, zone, operationTime, payMean);
					typeId = payMean.Id;
				}
				if (premAttAmount > result)
				{
					result = premAttAmount;
				}
			}

			return result;
		}

		private static decimal GetAttAmount(SuperAccount client, PaidZone zone, DateTime operTime, PayMean payMean)
		{
			decimal result;
			result = default(decimal);
			try
			{
				PriceManager priceManager = PriceManager.Instance;
				// Entry, exit and operation times all equal operTime, so the price is for a single
				// instant.
				PriceContext context = priceManager.InitPriceContext(zone, payMean, null, decimal.Zero, operTime, operTime, operTime, client, true);
				PriceStack stack = priceManager.Calculate(context);
				// With no details, the result stays zero.
				if (stack.Details.Count > 0)
				{
					result = stack.Details.Max(a => a.AttendantAmount);
				}
			}
			catch (PriceManagerException)
			{
				result = default(decimal);
			}
			return result;
		}

		internal static decimal GetAttendantAmount(BookingAccountStock bookingStock, int zoneId)
		{
			using (var db = new DbManager())
			{
				int bookingId = bookingStock.StockCategory.Id;
				// The tariff is keyed by zone id and the booking stock's category id, on a
				// connection of its own.
				BaseTariff tariff = DataAccessor<BaseTariff, BaseTariffAccessor>.CreateInstance(db).Select(db, zoneId, bookingId);
				return tariff.Extension.AttendantAmount;
			}
		}
	}
}
