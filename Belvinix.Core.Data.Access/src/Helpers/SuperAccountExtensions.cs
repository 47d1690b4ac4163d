/*
 * Extension methods that turn a super account's active rights into display text or into a list of
 * ActiveRightInfo entries. Both walk the rights from GetActiveRights. Both stop once maxCount is
 * passed, appending a "..." marker as long as something has already been produced. Both can hide
 * abonements whose amount is zero or below. The text form hands each description to StockHelper.
 * The list form builds names itself, optionally in another culture, and can include bookings while
 * hiding the stocks those bookings hang off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Globalization;

using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Access.Properties;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Interfaces;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.Ticket;

namespace Belvinix.Core.Data.Access.Helpers
{
	public static class SuperAccountExtensions
	{
		/// <summary>
		/// Lists every right with no count limit and with zero-amount abonements hidden.
		/// </summary>
		public static string GetActiveRightsDefinition(this SuperAccount sa)
		{
			return sa.GetActiveRightsDefinition(int.MaxValue, true);
		}

		public static string GetActiveRightsDefinition(this SuperAccount sa, int maxCount, bool ignoreZeroAbonements)
		{
			StringBuilder txt = new StringBuilder();
			int counter = 0;
			// Passes false, the same value the list method forwards when withBookings is off.
			foreach (var right in sa.GetActiveRights(false))
			{
				counter++;
				// The counter rises before the skip checks, so skipped rights still use up the
				// limit. The txt.Length test keeps at least one description before truncating. For
				// example, maxCount 2 with three printable rights yields two lines, then "..." on
				// the third pass.
				if (counter > maxCount && txt.Length > 0)
				{
					txt.Append("..."); break;
				}
				var abon = right as Abonement;
				var times = right as CountTicket;
				if (abon != null)
				{
					// Skipped only when the type's DenyAmount is false, the amount is zero or
					// below, and the caller asked to ignore such abonements.
					if (abon.AbonementType.DenyAmount == false && abon.Amount <= 0 && ignoreZeroAbonements) continue;
				}
				// Count tickets with exactly zero uses left are dropped whatever
				// ignoreZeroAbonements says.
				if (times != null && times.Amount == 0) continue;
				StockHelper.GetTicketOrAbonementDesctiption(txt, right, false);
				txt.AppendLine();
			}

			return txt.ToString();
		}

		/// <summary>
		/// Builds one entry per shown right; when truncated, the last entry has type AndMore and is
		/// named "...".
		/// </summary>
		public static List<ActiveRightInfo> GetActiveRightsDefinitionList(this SuperAccount sa, int maxCount, bool ignoreZeroAbonements, CultureInfo cultureInfo = null, bool withBookings = false)
		{
			var result = new List<ActiveRightInfo>();
			// Plain Name is used unless a culture different from the current thread's is
			// requested.
			Func<Category, INamedEntity, string> func = (tp, n) => n.Name;
			// Even the localizing variant falls back to Name when no Category is passed (tp null).
			if (cultureInfo != null && !Thread.CurrentThread.CurrentCulture.Equals(cultureInfo))
				func = (tp, n) => tp == null ? n.Name : tp.GetLocalizedOrDefaultName(cultureInfo);

			int counter = 0;
			var accountStocks = sa.GetActiveRights(withBookings).ToList();
			// Maps each booking's parent stock Id to the booking Id, so those parent stocks are
			// skipped below and only the booking entry shows.
			var anonimousBookingStockLinks = new Dictionary<int, int>();
			if (withBookings)
			{
				foreach (var bookingAccountStock in accountStocks.OfType<BookingAccountStock>())
				{
					anonimousBookingStockLinks[bookingAccountStock.Parent.Id] = bookingAccountStock.Id;
				}
			}
			foreach (var accountStock in accountStocks)
			{
				// These skips come before the counter, so hidden parent stocks do not count toward
				// maxCount.
				if(anonimousBookingStockLinks.ContainsKey(accountStock.Id)) continue;
				var sb = new StringBuilder();
				var ari = new ActiveRightInfo();
				counter++;
				// A single right is always returned even when maxCount is zero, because result
				// must be non-empty before truncating.
				if (counter > maxCount && result.Count > 0)
				{
					ari.Name = "...";
					ari.Type = ActiveRightInfo.InfoType.AndMore;
					result.Add(ari);
					break;
				}

				var bookingAccountStock = accountStock as BookingAccountStock;
				if (bookingAccountStock != null)
				{

					sb.AppendLine(bookingAccountStock.ActivityBookingInfo.ActivitySchedule.Activity.Name);
					sb.AppendLine(bookingAccountStock.ActivityBookingInfo.Place.Name);
					ari.Amount = 0;
					ari.DateFrom = bookingAccountStock.ActivityBookingInfo.ActivitySchedule.From;
					ari.DateTo = bookingAccountStock.ActivityBookingInfo.ActivitySchedule.SafeTo;
					ari.IsTimePatternApplied = true;
					ari.Name = sb.ToString();
					ari.Type = ActiveRightInfo.InfoType.Booking;
					result.Add(ari);
				}
				else
				{
					var abon = accountStock as Abonement;
					var times = accountStock as CountTicket;
					var timable = accountStock as ITimeable;
					// Non-abonement stocks are named after their stock category; abonements are
					// renamed from their abonement type further down.
					if (accountStock != null && abon == null)
					{
						string text = func(accountStock.StockCategory, accountStock.StockCategory);
						ari.Name = text;
						sb.Append(text);
					}
					else
					{
						string text = func(null, accountStock);
						ari.Name = text;
						sb.Append(text);
					}
					// Appends the validity period to sb and fills the dates on ari, shared by the
					// abonement and ticket branches. An applied pattern gives a "from" start and,
					// unless End is the endless date, a "to" end. Otherwise a not-activated text
					// is appended.
					Action tools = () =>
						{
							if (timable == null)
								return;
							if (timable.IsTimePatternApplied)
							{
								sb.Append(" ").Append(PresentationResourcies.SuperAccountExtensions_FromTime).Append(" ");
								sb.Append(timable.Start.ToFriendlyTimeString());
								ari.DateFrom = timable.Start;
								if (timable.End != TimePattern.Endless.EndlessDate)
								{
									sb.Append(" ").Append(PresentationResourcies.SuperAccountExtensions_ToTime).Append(" ");
									sb.Append(timable.End.ToFriendlyTimeString());
								}
							}
							else
							{
								sb.Append(PresentationResourcies.SuperAccountExtensions_NotActivatedYet);
							}
							ari.DateFrom = timable.Start;
							ari.DateTo = timable.End;
							ari.IsTimePatternApplied = timable.IsTimePatternApplied;
						};
					if (abon != null)
					{
						ari.Type = ActiveRightInfo.InfoType.Abonement;
						var tariffDescription = func(abon.AbonementType, abon.AbonementType);
						// Clears the name appended above so the abonement type name replaces it.
						sb.Clear();
						ari.Name = tariffDescription;
						sb.Append(tariffDescription);
						tools();
						ari.Amount = abon.Amount;
						// Checked after tools has run, so a skipped abonement still counted toward
						// maxCount but adds no entry.
						if (abon.Amount <= 0 && abon.AbonementType.DenyAmount == false && ignoreZeroAbonements) continue;
						ari.Name = sb.ToString();
						
					}
					else if (times != null && times.Amount > 0)
					{
						// A count ticket with zero uses left misses this branch and is still
						// added, carrying only its name.
						ari.Type = ActiveRightInfo.InfoType.Ticket;
						tools();
						sb.AppendFormat(PresentationResourcies.SuperAccountExtensions_TicketCountTimesFormat, times.Amount);
						ari.Amount = times.Amount;
						// AmountTotal is the ticket type's MaxTimes, so an entry can read, for
						// example, 3 left of 10.
						ari.AmountTotal = times.TicketType.MaxTimes;
					}
					if (timable != null)
					{
						ari.IsTimePatternApplied = timable.IsTimePatternApplied;
					}
					result.Add(ari);
				}
			}
			return result;
		}
	}
}
