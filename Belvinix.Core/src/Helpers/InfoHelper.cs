/*
 * Estimates what a client owes for items and paid zones in use, and what abonement balance remains
 * for categories not yet in use. GetPrice is the core step. It lets AbonementController consume
 * abonements, prices the remainder through TimeTariffActivity and applies the account's first
 * discount. Inventory views price each open order detail from its give-out time. Zone views run
 * exit decisions with stub makers and validators as a preview, and predicate views price a
 * hypothetical issue starting now. GetTimableViews merges all three, and actual usage hides
 * predictions for the same category.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Composite.Stirrup.Determination;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.SkiLease;
using Belvinix.Core.Tarifficators;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Helpers
{
	/// <summary>
    /// Этот класс используется для расчета стоимости/времени действия абонемента на данной услуге
	/// </summary>
	public static class InfoHelper
	{
		/// <summary>
		/// Returns the amount due for using good from giveOut to now, or null when no price can be
		/// computed. view is filled in either case, but ToPay and CategoryId are set only on
		/// success. ProcessAbonements runs first because its end time and last abonement decide
		/// what GetPriceStack prices.
		/// </summary>
		public static decimal? GetPrice(SuperAccount sa, Category good, DateTime giveOut, DateTime now, out TimableView view, CultureInfo cultureInfo = null)
		{
			DateTime end;
			Abonement lastAbon;
		    Dictionary<Abonement, decimal> usedAbonements;
			decimal abonementPayed;
			decimal amountLeft;

		    TimingScheduleTime? timingScheduleTime;
            AbonementController.ProcessAbonements(
                sa,
                good,
                giveOut,
                now,
                now,
                out end,
                out usedAbonements,
                out lastAbon,
                out abonementPayed,
                out amountLeft,
                out timingScheduleTime
            );

			// Name uses the stored name when no culture is requested or it matches the thread
			// culture, else the localized name. AmountLeft is the summed amount of the used
			// abonements minus what was consumed: abonements of 100 and 50 with 30 and 0 consumed
			// give AbonementPayed 30 and AmountLeft 120.
			view = new TimableView
			{
                Name = cultureInfo == null || Thread.CurrentThread.CurrentCulture.Equals(cultureInfo) ? good.Name : good.GetLocalizedOrDefaultName(cultureInfo),
				From = giveOut,
				Used = (decimal)(now - giveOut).TotalMinutes,
				AbonementPayed = usedAbonements.Values.Sum(),
				AmountLeft = usedAbonements.Keys.Sum(a => a.Amount) - usedAbonements.Values.Sum()
			};

			PriceContext pc;
			PriceStack stack = GetPriceStack(sa, good, giveOut, now, lastAbon, end, out pc, timingScheduleTime);
			// A null stack, from a Black pay method or a pricing exception, ends here with view
			// only partly filled.
			if (stack == null)
			{
				return null;
			}

			decimal toPay = stack.Amount;

			// pc was built for the price target, which may be the abonement type; the discount is
			// computed against this context with the actual good set.
			pc.Good = good;

            Discount discount = sa.FindFirst<Discount>();

            // Only a positive amount is discounted, and only the first Discount found on the
            // account is used. If CalculateDiscount throws, the undiscounted amount stands.
            if (stack.Amount > 0 && discount != null)
            {
                try
                {
                    DiscountType discountType = discount.DiscountType;
                    PriceContext pcDiscount;
                    PriceStack stackDiscount = PriceManager.Instance.CalculateDiscount(stack, pc, discountType, out pcDiscount);
                    toPay -= stackDiscount.Amount;
                }
                catch
                {
                }
            }

			view.ToPay = toPay;
			view.CategoryId = good.Id;

			return toPay;
		}

		/// <summary>
		/// Prices the target over the span from giveOut to the abonement end. Returns null when the
		/// stack's pay method is Black, or null with pc null when anything throws.
		/// </summary>
		private static PriceStack GetPriceStack(SuperAccount sa, Category good, DateTime giveOut, DateTime now, Abonement lastAbon, DateTime end, out PriceContext pc, TimingScheduleTime? timingScheduleTime)
		{
			try
			{
				// With an abonement in play, the tariff of its abonement type applies rather than
				// the good's own.
				Category prTarget = lastAbon != null ? lastAbon.AbonementType : good;

				TimeSpan ts = end - giveOut;
				PriceStack stack;

				TimeTariffActivity.Calculate(sa, prTarget, SkiObjectsHelper.Currency, giveOut, now, ts, out pc, out stack, now, timingScheduleTime, true);

				if (stack.PayBookingMethod == BookingPayMethod.Black)
				{
					return null;
				}

				return stack;
			}
			catch
			{
				pc = null;
				return null;
			}
		}

		/// <summary>
		/// Predicts the abonement balance of every procat and paid-zone category by pricing a
		/// hypothetical issue from now lasting predicateMinutes. Zero minutes returns an empty list
		/// before any category is loaded.
		/// </summary>
		public static List<TimableView> GetPredicateList(SuperAccount sa, int predicateMinutes, CultureInfo cultureInfo = null)
		{
			List<TimableView> res = new List<TimableView>();

			if (predicateMinutes == 0)
			{
				return res;
			}

			List<ProcatCategory> procatCategories = StockDataAccess<ProcatCategory, ProcatCategoryAccessor>.CreateInstance().SelectAll();
			List<PaidZone> paidZonesCategories = StockDataAccess<PaidZone, PaidZoneAccessor>.CreateInstance().SelectAll();

			DateTime now = DateTimeExtensions.Now;
			
			DateTime end = now.AddMinutes(predicateMinutes);

			// The int result is unused; the function exists to add one view per category, and a
			// failed price still adds its view.
			Func<Category, int> procatCategoryFunc = category =>
			{
                TimableView view;

                GetPrice(sa, category, now, end, out view, cultureInfo);
                res.Add(view);

                return 1;
			};

			procatCategories.ForEach(a => procatCategoryFunc(a));
			paidZonesCategories.ForEach(a => procatCategoryFunc(a));

			// Predicted views show balance, not usage, so the hypothetical consumption is added
			// back. With a 120 abonement and 60 predicted consumption, AmountLeft goes from 60 to
			// 120 and AbonementPayed to 0. The result equals the summed amounts of the abonements
			// ProcessAbonements selected.
			res.ForEach(a =>
			{
				a.Used = 0;
				a.ToPay = 0;
				a.From = null;
				a.AmountLeft += a.AbonementPayed;
				a.AbonementPayed = 0;
			});

			// Categories with no remaining abonement amount are dropped.
			return res.Where(a => a.AmountLeft > 0).ToList();
		}

		/// <summary>
		/// Predictions are computed first but appended last, minus any whose CategoryId already
		/// appears among the actual inventory or zone views.
		/// </summary>
		public static List<TimableView> GetTimableViews(SuperAccount client, DateTime now, int predicateMinutes, CultureInfo cultureInfo = null)
		{
			List<TimableView> res = new List<TimableView>();

			var preds = GetPredicateList(client, predicateMinutes, cultureInfo);

			FillInventoryViews(client, now, res, cultureInfo);
            FillInZoneViews(client, now, res, cultureInfo);

			if (preds.Count > 0)
			{
				List<int> ids = res.Select(a => a.CategoryId).ToList();

				preds = preds.Where(a => !ids.Contains(a.CategoryId)).ToList();
				res.AddRange(preds);
			}

			return res;
		}

		private static void FillInventoryViews(SuperAccount client, DateTime now, List<TimableView> timableViews, CultureInfo cultureInfo)
		{
			timableViews.AddRange(EnumerateInventoryViews(client, now, cultureInfo));
		}
        
		/// <summary>
		/// Yields a priced view for each of the client's order details not yet returned. As an
		/// iterator, the queries and packet bookkeeping run only when the sequence is enumerated.
		/// </summary>
		public static IEnumerable<TimableView> EnumerateInventoryViews(SuperAccount sa, DateTime now, CultureInfo cultureInfo)
		{
			List<OrderDetail> invs = StockDataAccess<OrderDetail, OrderAccessor.DetailAccessor>.CreateInstance().SelectDetailsForClient(sa.Id).Where(o => !o.ReturnTime.HasValue).ToList();

			// invDict is passed by ref, so PacketsAtClient may change or replace it.
			var invDict = CurrentOrderContext.GetInvQtyAtClient(sa);
			var packets = CurrentOrderContext.PacketsAtClient(sa, ref invDict);

			// Decides whether a detail was issued as part of a packet and claims one unit of that
			// packet's matching component. Repeated details of the same stock therefore take
			// separate slots until the component amount reaches zero.
			Func < OrderDetail, bool> conFunc = detail =>
			{
				List<PacketDesc> pwps = packets.Where(a => a.Details.FirstOrDefault(pd => pd.StockId == detail.InventoryId && pd.Amount > 0) != null).ToList(); //пакеты изначально состояли заполнены

				if (pwps.Count == 0) //наша выдача не является результатом выдачи пакета
				{
					return false;
				}

                // A packet counts only if one of the client's open details is the packet itself
                // (InventoryId equal to its StockId) given out at the same time as this detail.
                var match = invs
                    .Join(pwps, od => od.InventoryId, p => p.StockId, (od, p) => new {od, p})
                    .Where(a => a.od.GiveOutTime == detail.GiveOutTime)
                    .Select(a => new {Packet = a.p, a.od})
                    .FirstOrDefault();

				if (match == null)
				{
					return false;
				}

				InventoryDesc inv = match.Packet.Details.First(pd => pd.StockId == detail.InventoryId && pd.Amount > 0);

				// This mutates the shared packets list, and the Amount > 0 filters then skip
				// exhausted components.
				inv.Amount--;

				return true;
			};

			foreach (OrderDetail detail in invs)
			{
                TimableView view;

				AccountStock asInv = sa.FindAccountStock(detail.InventoryId);

                // The returned price is ignored because the view already holds ToPay.
                GetPrice(sa, asInv.StockCategory, detail.GiveOutTime, now, out view, cultureInfo);
                view.AccountStockId = detail.InventoryId;


				// Packet components carry no price or abonement figures of their own.
				if (conFunc.Invoke(detail))
				{
                    view.ToPay = null;
                    view.AbonementPayed = 0;
                    view.AmountLeft = 0;
				}

				yield return view;
			}
		}

		/// <summary>
		/// Adds views for paid-zone visits with positive Amount. A visit tied to a booking in use
		/// at its enter time goes only through the booking path, and other visits go through the
		/// classical exit decision. servicePoint stays null for both.
		/// </summary>
		private static void FillInZoneViews(SuperAccount sa, DateTime operationTime, List<TimableView> timableViews, CultureInfo cultureInfo = null)
		{
			List<PaidZoneVisit> visits = sa.FindAll<PaidZoneVisit>().Where(a => a.Amount > 0).ToList();
			bool existImmatures = (visits.Count > 0);

			if (existImmatures)
			{
				List<BookingAccountStock> bookingAccountStocks = sa.FindAll<BookingAccountStock>();

				ServicePoint servicePoint = null;

				foreach (PaidZoneVisit visit in visits)
				{
					var paidZone = visit.StockCategory as PaidZone;
					DateTime visitEnter = visit.EnterTime;

					// Picks the booking whose activity good is the visited zone's category.
					BookingAccountStock bas =
						DecidePaidZoneExit.GetUsingBookingStocks(bookingAccountStocks, visitEnter)
						.FirstOrDefault(a => a.ActivityBookingInfo.ActivitySchedule.Activity.Good.Id == visit.StockCategory.Id);

					// Minutes since entry: entering at 10:00 with an operation at 10:45 gives 45.
					var usedMinutes = (decimal)(operationTime - visitEnter).TotalMinutes;

					if (bas != null)
					{
						try
						{
						    ActivitySchedule activitySchedule = bas.ActivityBookingInfo.ActivitySchedule;
						    // Run with stub transaction maker and validator and expectClose false, so
						    // this is a price preview only.
						    var aControl = DecidePaidZoneExit.Decide(
						        servicePoint,
						        sa,
						        paidZone,
						        operationTime,
                                false,
                                (Geography)null,
                                activitySchedule.Place.Id,
                                activitySchedule.Activity.Id,
                                false,
						        ts: null,
                                isThrowTerminateException: false,
						        maker: new DecideExitTranMakerStub(),
                                validator: new DecideExitValidatorStub(sa),
                                expectClose: false
                            );

							// Only a BookingAccountStock result yields a view; otherwise the visit
							// adds nothing.
							var scheduleAccountStock = aControl.BookingAccessType as BookingAccountStock;

							if (scheduleAccountStock != null)
							{

                                var bookedSchedule = scheduleAccountStock.ActivityBookingInfo.ActivitySchedule;
								// AbonementPayed here holds minutes since the booked start, not an
								// abonement sum. ToPay is null unless the price is positive.
								TimableView view = new TimableView
								{
									AccountStockId = visit.Id,
								    Name = bookedSchedule.Activity.Name,
									From = bookedSchedule.From,
									Used = usedMinutes,
									AbonementPayed = (decimal)(operationTime - bookedSchedule.From).TotalMinutes,
									AmountLeft = 0,
                                    ToPay = aControl.PriceStack != null && aControl.PriceStack.Amount > 0 ? (decimal?)aControl.PriceStack.Amount : null,
									IsBooking = true,
									BookedFrom = bookedSchedule.From,
									BookedTo = bookedSchedule.SafeTo, 
								};

								timableViews.Add(view);
							}

							// Booked visits never fall through to the classical path. If the
							// decision throws, no view is added.
							continue;
						}
						catch
						{
							continue;
						}
					}

					SuperAccount clientAccount = sa;
					bool allowNegative = false;

					Dictionary<Abonement, decimal> aboneSubstraction;
					PriceStack priceStack;

					bool backOperation = false;
					try
					{
						var c = DecidePaidZoneExit.DecideClassical(
							servicePoint,
							sa,
							paidZone,
							clientAccount,
							operationTime,
							backOperation,
							allowNegative,
							new DecideExitTranMakerStub(),
                            new DecideExitValidatorStub(sa),
                            expectClose: false
                        );

					    aboneSubstraction = c.AbonementSubstracts;
						priceStack = c.PriceStack;
					}
					catch
					{
						// A failed classical decision still adds a view, with zero abonement
						// figures and null ToPay.
						aboneSubstraction = null;
						priceStack = null;
					}

					bool cultureMatching = cultureInfo == null || Thread.CurrentThread.CurrentCulture.Equals(cultureInfo);

					TimableView view2 = new TimableView
					{
						AccountStockId = visit.Id,
						CategoryId = paidZone.Id
					};
                    view2.Name = cultureMatching ? paidZone.Name : paidZone.GetLocalizedOrDefaultName(cultureInfo);
					view2.From = visitEnter;
					view2.Used = usedMinutes;
					view2.AbonementPayed = aboneSubstraction != null ? aboneSubstraction.Values.Sum() : 0;
					view2.AmountLeft = aboneSubstraction != null ? aboneSubstraction.Keys.Sum(a => a.Amount) - aboneSubstraction.Values.Sum() : 0;
					view2.ToPay = priceStack != null && priceStack.Amount > 0 ? (decimal?)priceStack.Amount : null;

					timableViews.Add(view2);
				}
			}

		}

		/// <summary>
		/// Zone views only, without inventory or predictions.
		/// </summary>
		public static List<TimableView> GetInZoneViews(SuperAccount client, DateTime now, CultureInfo cultureInfo = null)
		{
			List<TimableView> res = new List<TimableView>();

			FillInZoneViews(client, now, res, cultureInfo);

			return res;
		}

		/// <summary>
		/// Inventory views only, collected eagerly into a list.
		/// </summary>
		public static List<TimableView> GetInventoryViews(SuperAccount client, DateTime now, CultureInfo cultureInfo = null)
		{
			List<TimableView> res = new List<TimableView>();

			FillInventoryViews(client, now, res, cultureInfo);

			return res;
		}
	}
}
