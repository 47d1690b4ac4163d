/*
 * Shared helpers for deciding a paid-zone visit. They work out abonement coverage on a temporary
 * activation that is always undone, build the entry or exit message from abonement time plus the
 * time the client's money buys, and pick which indication to show. They also load activity
 * schedules for a good, and build an assertion that either throws or returns a result marking no
 * booking access. Finally, they test place ancestry using a leaf cache owned by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Goods;
using Belvinix.Core.Helpers;
using Belvinix.Core.MeansOfPay;
using Belvinix.Core.Tarifficators;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using BLToolkit.Data.Linq;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.Tariffs;

namespace Belvinix.Core.Composite.Stirrup.Determination.Helpers
{
	internal static class DecidePaidZoneCommon
	{
		/// <summary>
		/// Strips carriage returns, so that AppendLine output ends each line with a bare newline.
		/// </summary>
		private static StringBuilder Tr(StringBuilder sb)
		{
			sb.Replace("\r", "");
			return sb;
		}

		/// <summary>
		/// Fills decideResult with what the client's abonements cover between operationTime and
		/// expectedTimeInZoneEnd. toUpPayGood is the upgrade's abonement type when there is one,
		/// otherwise the original category.
		/// </summary>
		internal static void CalculateAbonementUsage(SuperAccount client, Category goodCategory, DateTime operationTime, DateTime expectedTimeInZoneEnd, PaidZoneDecideResult decideResult,
			out DateTime timePaidByAbonements, out Category toUpPayGood, out TimingScheduleTime? timingScheduleTime)
		{
			Contract.Requires<ArgumentNullException>(decideResult != null, "decideResult");

			// Abonements are activated only for this calculation, and the finally block always
			// undoes it, even when ProcessAbonements throws.
			var tempActivateList = AbonementController.TryActivateAbonements(client, operationTime, expectedTimeInZoneEnd);
			try
			{
				var abonementSubstracts = new Dictionary<Abonement, decimal>();
				AbonementController.ProcessAbonements(client, goodCategory,
						operationTime, expectedTimeInZoneEnd, operationTime, out timePaidByAbonements, out abonementSubstracts,
						out var upgradeTo, out var minutesPaid, out var attendantAmount, out timingScheduleTime);

				decideResult.AbonementSubstracts = abonementSubstracts;
				// This adds to the result rather than setting it, so a fresh result ends up
				// holding just the minutes paid.
				decideResult.VisitDuration += minutesPaid;
				decideResult.AttendantAmount = attendantAmount;
				decideResult.AbonementPayedEnd = timePaidByAbonements;
				toUpPayGood = (upgradeTo == null) ? goodCategory : upgradeTo.AbonementType;
			}
			finally
			{
				AbonementController.UndoActivateAbonements(tempActivateList);
			}
		}

		/// <summary>
		/// When predicateDuration is zero, the message shows only the balance. Otherwise it reports
		/// how long the client can stay: abonement-covered minutes plus the minutes that the money,
		/// after any discount, pays for in full tariff details.
		/// </summary>
		public static string GetMessageToDisplay(PaidZoneDecideResult result, ServicePoint sp, SuperAccount client, PaidZone zone,
			Discount discount, DateTime operationTime, bool isEnter, int predicateDuration, bool isAttendantPass)
		{
			StringBuilder message = new StringBuilder();
			// The visit duration line is shown only when leaving and not on an attendant pass.
			if (!isEnter && !isAttendantPass)
			{
				message.AppendLine(MessageHelper.VisitDuration(ReportsHelper.GetUserFriendlyDurationValue((int)result.VisitDuration)));
			}

			if (isAttendantPass)
			{
				message.AppendLine(MessageHelper.AttendantPass());
			}

			if (predicateDuration == 0)
			{
				message.Append(MessageHelper.PaidZoneWithoutPredicate(client.MoneyAmount));
				return Tr(message).ToString();
			}

			// The planned duration is at least the visit so far. For example, a plan of 60 and a
			// visit of 75 becomes 75.
			if (result.VisitDuration > predicateDuration)
			{
				predicateDuration = (int)result.VisitDuration;
			}
			Func<string, decimal, string> messageProto1, messageProto2;
			if (isEnter)
			{
				messageProto1 = MessageHelper.ZoneEnterLeftMore;
				messageProto2 = MessageHelper.ZoneEnterLeft;
			}
			else
			{
				messageProto1 = MessageHelper.ZoneExitLeftMore;
				messageProto2 = MessageHelper.ZoneExitLeft;
			}
			if (result.VisitDuration > predicateDuration)
			{
				message.Append(messageProto1(ReportsHelper.GetUserFriendlyDurationValue(predicateDuration), client.MoneyAmount));
				return Tr(message).ToString();
			}

			// A scratch result, so that the coverage calculation does not change the caller's
			// result.
			var tempResult = new PaidZoneDecideResult();

			var enterTime = operationTime;
			// On exit, time is counted from the recorded enter time of a visit stock with a
			// positive amount. Otherwise it is counted from operationTime.
			if (!isEnter)
			{
				var visit = client.FindAccountStockWithPrimaryProperty(zone, (PaidZoneVisit a) => a.Amount > decimal.Zero);
				if (visit != null)
				{
					enterTime = visit.EnterTime;
				}
			}
			// For example, an entry at 10:00 with a planned 90 minutes gives a planned end of
			// 11:30.
			var plannedEnd = enterTime.AddMinutes(predicateDuration);
			DateTime expectedabonementLive;
			Category goodForCalculate;
			TimingScheduleTime? timingScheduleTime;
			CalculateAbonementUsage(client, zone, enterTime, plannedEnd, tempResult, out expectedabonementLive, out goodForCalculate, out timingScheduleTime);
			// These are the minutes from entry that the abonements cover, which is zero when they
			// cover nothing.
			var tempPredicateDuration = expectedabonementLive - enterTime;
			var tempPredicateDurationMinutes = tempPredicateDuration.TotalMinutes;

			bool isMoneyWithMoney = false;
			decimal tempClientAmountMoney = client.MoneyAmount;
			// Money time is priced only when there is a good to price and the client has a money
			// stock.
			if (goodForCalculate != null && client.Money != null)
			{
				try
				{
					PayMean payMean4Calc = (PayMean)client.Money.StockCategory;
					PriceContext context;
					PriceStack stack;
					TimeTariffActivity.Calculate(client, goodForCalculate, payMean4Calc, enterTime, plannedEnd, tempPredicateDuration,
						out context, out stack, operationTime, timingScheduleTime);
					if (discount != null)
					{
						PriceStack clientPriceStack;
						PriceContext clientPriceContext;
						// On exit, the discount base is priced up to now rather than up to the
						// planned end.
						TimeTariffActivity.Calculate(client, goodForCalculate, payMean4Calc, enterTime, isEnter ? plannedEnd : operationTime,
							tempPredicateDuration, out clientPriceContext, out clientPriceStack, operationTime,
							timingScheduleTime);

						DecideClientDiscountResult tempDiscountResult = DiscountClientDecideActivity.DecideClientDiscount(null, discount, sp, client, true, clientPriceContext, clientPriceStack, CheckRightParam.WithCurrentClient, decimal.Zero);
						// The discount is added to the money the client can spend on the details.
						tempClientAmountMoney += tempDiscountResult.Amount;
					}
					decimal amountInMinutesCurrent = decimal.Zero;
					bool isAllDetailsPaid = true;
					// Details are paid in order until one costs more than what is left. For
					// example, with 100 and details of 40 for 10 minutes, 50 for 15 and 30 for 10,
					// the first two are paid for 25 minutes and 10 is left.
					for (int i = 0; i < stack.Details.Count; i++)
					{
						if (tempClientAmountMoney < stack.Details[i].Amount)
						{
							isAllDetailsPaid = false;
							break;
						}
						tempClientAmountMoney -= stack.Details[i].Amount;
						amountInMinutesCurrent += stack.Details[i].Count;
					}
					tempPredicateDurationMinutes += (double)amountInMinutesCurrent;
					// Money left over after every detail is paid selects the "more" message.
					isMoneyWithMoney = isAllDetailsPaid && tempClientAmountMoney > decimal.Zero;
				}
				catch (PriceManagerException)
				{
				}
			}
			// This uses a tolerance, because the minutes come from a double TimeSpan value.
			bool isNotLeftAnyTime = Math.Abs(tempPredicateDurationMinutes) < 0.001;
			if (!isEnter && isNotLeftAnyTime)
			{
				// With no time left on exit, only the deposit message is shown.
				message.AppendLine(MessageHelper.ZoneDeposit(client.MoneyAmount));
				return Tr(message).ToString();
			}
			if (isNotLeftAnyTime && predicateDuration != 0)
			{
				// On entry with no covered time, the planned duration is shown instead.
				tempPredicateDurationMinutes = predicateDuration;
			}
			// The amount shown is the money left after the paid details, not the starting balance.
			message.Append((isMoneyWithMoney ? messageProto1 : messageProto2)(ReportsHelper.GetUserFriendlyDurationValue((int)tempPredicateDurationMinutes), tempClientAmountMoney));
			return Tr(message).ToString();
		}

		/// <summary>
		/// Priority order: the indicator of the last abonement key in enumeration order, then the
		/// client's money indicator or the currency's, then the client category's. A null client
		/// gets only the abonement indicator or NoIndicate.
		/// </summary>
		internal static Data.Model.Base.Indicate GetZoneIndication(SuperAccount client, PaidZoneDecideResult paidZoneDecideResult)
		{
			var indication = Belvinix.Core.Data.Model.Base.Indicate.NoIndicate;

			if (paidZoneDecideResult != null && paidZoneDecideResult.AbonementSubstracts != null)
			{
				var abonement = paidZoneDecideResult.AbonementSubstracts.Keys.LastOrDefault();
				if (abonement != null)
				{
					indication = abonement.Indicator;
				}
			}
			if (client == null) return indication;

			// Indications are compared by AccessCode, not by reference.
			if (indication.AccessCode == Belvinix.Core.Data.Model.Base.Indicate.NoIndicate.AccessCode)
			{
				indication = client.Money != null ? client.Money.Indicator : SkiObjectsHelper.Currency.Indicator;
			}
			if (indication.AccessCode == Belvinix.Core.Data.Model.Base.Indicate.NoIndicate.AccessCode)
			{
				indication = client.ClientCategory.Indicator;
			}

			return indication;
		}

		/// <summary>
		/// This returns the exception and does not throw it; the caller decides whether to throw.
		/// </summary>
		public static Exception GetSpHasNoMoneyStockErr()
		{
			return new RightNotExistException("Точка обслуживания не может работать с деньгами", "Нет денег у СП");
		}

		/// <summary>
		/// Collects the activity subtree rooted at activityId and loads that good's schedules for
		/// those activities, ordered by From.
		/// </summary>
		internal static List<ActivitySchedule> GetActivitySchedules(int activityId, int goodId, DateTime? inPassTime = null)
		{
			using (var db = new DbManager())
			{
				var query = new SqlQueryEx();

				var activities = query.SelectTreeByRoot<Activity>(db, activityId).Select(a => a.Id).ToArray();
				IQueryable<ActivitySchedule> activitySchedules = db.GetTable<ActivitySchedule>().Where(s => s.Activity.Good.Id == goodId
				                                                                                            && activities.Contains(s.Activity.Id));
				// With a time given, a schedule matches from LuftMinutes before From up to To,
				// both ends inclusive. For example, From 10:00, a luft of 15 and To 11:00 accept
				// 09:45 to 11:00.
				if (inPassTime != null)
				{
					activitySchedules = activitySchedules.
						Where(s =>
							s.From.AddMinutes(-s.LuftMinutes) <= inPassTime
							&& s.To >= inPassTime);
				}
				ActivityScheduleAccessor accessor = StockDataAccess<ActivitySchedule, ActivityScheduleAccessor>.CreateInstance();
				var schedules = accessor.SelectWithUpload(db, activitySchedules);
				var result = schedules.OrderBy(a => a.From).ToList();
				return result;
			}
		}

		/// <summary>
		/// The condition returns true when something is invalid, and a valid condition yields null.
		/// When invalid, the throwing variant throws ex, or a NoBooking exception if ex is null;
		/// the other variant returns a result with BookingAccessType null.
		/// </summary>
		internal static Func<Func<bool>, TerminateException, PaidZoneDecideResult> DefineAssertFunction(bool isThrowTerminateException)
		{
			Func<Func<bool>, TerminateException, PaidZoneDecideResult> fakeAssertion;
			if (isThrowTerminateException)
			{
				fakeAssertion = (invalidateCondition, ex) =>
				{
					var result = invalidateCondition();
					if (!result)
					{
						return null;
					}

					throw ex ?? new TerminateException(MessageHelper.NoBooking(), false);
				};
			}
			else
			{
				fakeAssertion = (invalidateCondition, ex) =>
				{
					var result = invalidateCondition();
					if (!result)
					{
						return null;
					}

					return new PaidZoneDecideResult
					{
						BookingAccessType = null,
					};
				};
			}
			return fakeAssertion;
		}

		/// <summary>
		/// True when the ids match or parentId is among the leaves selected for childId. The
		/// caller's dictionary caches each child's list, so a repeat childId does not query again.
		/// </summary>
		public static bool PlaceIsParentForPlace(int parentId, int childId, Dictionary<int, List<Place>> leafs)
		{
			if (parentId == childId) return true;
			List<Place> placesList;
			if (!leafs.TryGetValue(childId, out placesList))
			{
				placesList = new SqlQueryEx().SelectLeafByNode<Place>(childId);
				leafs.Add(childId, placesList);
			}
			return placesList.Any(a => a.Id == parentId);
		}
	}
}
