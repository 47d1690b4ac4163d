/*
 * Builds the data a cash desk needs to draw its hot-key buttons and formats their captions. For
 * each hot key it finds the active account stock the desk holds for the key's category, prices it,
 * and loads its activities and localized names into a ButtonInfo. Keys are dropped when no active
 * stock is found, when count goods are excluded, or when the tariff disallows the sale and the
 * good has no activities. One DbManager and one timestamp are shared by every key in a single
 * fill.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.CountGoods;
using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.Insurance;
using Belvinix.Core.Data.Model.ItfClasses.Base;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.Ticket;
using NLog;
using Belvinix.Common.Misc;

namespace Belvinix.Core.Data.Access.Helpers {
	public static class HotKeyHelper {
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Sorts by Key.Order after filling. The list may hold fewer entries than the panel has
		/// keys, because filtered or failing keys are not added.
		/// </summary>
		public static List<ButtonInfo> GetButtonInfo(HotKeyPanel keys, CashDesk cashDesk, Boolean skipCountGoods, Boolean skipNotAllow) {
			var ret = new List<ButtonInfo>(keys.HotKeys.Count);
			FillButtonInfo(keys.HotKeys, cashDesk, skipCountGoods, skipNotAllow, ret);
			ret = ret.OrderBy(a => a.Key.Order).ToList();
			return ret;
		}

		/// <summary>
		/// Appends to the caller's list rather than replacing it. Each key is handled in its own
		/// try block, so one failing key is logged and skipped while the keys before and after it
		/// are still added.
		/// </summary>
		public static void FillButtonInfo(IEnumerable<HotKey> hotKeys, CashDesk cashDesk, Boolean skipCountGoods, Boolean skipNotAllow, List<ButtonInfo> result) {
			using (var db = new DbManager()) {
				var pm = PriceManager.Instance;
				var now = DateTimeExtensions.Now;
				var activityAccessor = ActivityAccessor.CreateInstance(db);
				var lookupInterfaceAccessor = LookupInterfaceAccessor.CreateInstance(db);

				_logger.Trace("Filling hot keys for {0}, skipCountGoods={1}, skipNotAllow={2}", cashDesk.Name, skipCountGoods, skipNotAllow);
				foreach (HotKey key in hotKeys) {
					try {
						// A failing cast or a missing stock throws here and is caught below, so
						// the key is skipped.
						var stock = (Category) key.Stock;
						_logger.Trace("Processing key: {0} (#{1})", stock.Name, key.HotKeyId);

						AccountStock accountStock = GetAccountStock(stock, cashDesk);

						if (accountStock == null || !accountStock.IsActive) {
							_logger.Trace("\tSkipped: not found on cashdesk");
							continue;
						}

						if (skipCountGoods && accountStock is CountGood) {
							_logger.Trace("\tSkipped: is count good");
							continue;
						}

						PayMean pay =  null;

						PriceContext context = pm.InitPriceContext(stock, pay, null, Decimal.One, now, now, now, null, false);

						// When both the good and the payment are currencies, the key's Amount
						// becomes a fixed amount.
						if (context.Good is Currency && context.Pay is Currency)
							context.FixedAmount = key.Amount;

						// Abonement types are priced over their default length. For example, 90
						// minutes makes To equal From plus an hour and a half.
						var accountStockAs = accountStock as AbonementTypeStock;
						if (accountStockAs != null)
							context.To = context.From.AddMinutes((double)accountStockAs.AbonementType.DefaultAmountInMinutes);

						var activities = activityAccessor.SelectForGood(stock);

						PriceStack price = TryCalculate(db, pm, context);

						// A key whose good has activities is kept even when the tariff disallows
						// it. Only goods with no activities are filtered on Allow.
						if (activities.Count == 0 && !price.Allow && skipNotAllow) {
							_logger.Trace("\tSkipped: not allowed by tariff");
							continue;
						}
						
						var ext = lookupInterfaceAccessor.SelectByStockIdAndType(stock.Id, stock.StockType);

						LocaleTextList names;
						// Without extended data an empty list is used, so ButtonInfo.LocaleNames
						// is not left null by this method.
						if (ext != null && ext.ExtendedData != null) {
							names = ext.ExtendedData.Names;
						} else {
							names = new LocaleTextList();
						}

						result.Add(new ButtonInfo {
							CashDesk = cashDesk,
							Context = context,
							Key = key,
							Price = price,
							Stock = accountStock,
							Image = key.Image,
							ImageLocation = key.ImageLocation,
							VAlignment = key.VAlignment,
							HAlignment = key.HAlignment,
							BackgroundImage = key.BackgroundImage,
							ShowHotKeyImage = key.ShowHotKeyImage,
							ForeColor = key.HotKeyExtendedData.ForeColor,
							LocaleNames = names,
							Activities = activities
						});
					}
					catch (Exception ex) {
						_logger.Error(ex, "Skipped because of Exception");
					}
				}
			}
		}

		/// <summary>
		/// Returns a disallowed, zero-amount stack when Calculate returns null or throws
		/// PriceManagerException. Any other exception propagates, and FillButtonInfo's catch then
		/// skips the key.
		/// </summary>
		public static PriceStack TryCalculate(DbManager db, PriceManager pm, PriceContext pc) {
			var defaultStack = PriceStack.CreateInstance(false, 0m);
			defaultStack.Allow = false;
			try {
				return pm.Calculate(db, pc, false) ?? defaultStack;
			}
			catch (PriceManagerException) {
				return defaultStack;
			}
		}

		/// <summary>
		/// Maps the category's runtime type to the account-stock type searched for on the cash
		/// desk, and the first matching check wins. Categories of any other type return null, which
		/// FillButtonInfo treats as not found.
		/// </summary>
		public static AccountStock GetAccountStock(Category eStock, CashDesk servicePoint) {
			AccountStock stock = null;
			if (eStock is AbonementType) {
				stock = servicePoint.FindAccountStockWithPrimaryProperty<AbonementTypeStock>(eStock, null);
				return stock;
			}
			if (eStock is CountGoodCategory) {
				stock = servicePoint.FindAccountStockWithPrimaryProperty<CountGood>(eStock, null);
				return stock;
			}
			if (eStock is CountTicketType) {
				stock = servicePoint.FindAccountStockWithPrimaryProperty<CountTicketTypeStock>(eStock, null);
				return stock;
			}
			if (eStock is Currency) {
				stock = servicePoint.FindAccountStockWithPrimaryProperty<Money>(eStock, null);
				return stock;
			}
			if (eStock is FacilityType) {
				stock = servicePoint.FindAccountStockWithPrimaryProperty<Facility>(eStock, null);
				return stock;
			}
			if (eStock is PaidZone) {
				stock = servicePoint.FindAccountStockWithPrimaryProperty<PaidZoneVisit>(eStock, null);
				return stock;
			}
			if (eStock is InsuranceCategory) {
				stock = servicePoint.FindAccountStockWithPrimaryProperty<Belvinix.Core.Data.Model.Insurance.Insurance>(eStock, null);
				return stock;
			}
			return stock;
		}

		/// <summary>
		/// Format arguments are {0} the description, {1} the key amount and {2} the total. For
		/// currency keys the total is the price amount alone; otherwise it is amount times price,
		/// e.g. 3 and 50 give 150. The key's caption takes precedence over the default, and the
		/// default over "{0}".
		/// </summary>
		public static String GetKeyCaption(HotKey key, PriceStack price, String defaultCaptionFormat) {
			String captionFormat = String.IsNullOrEmpty(key.Caption) ? defaultCaptionFormat : key.Caption;
			captionFormat = String.IsNullOrEmpty(captionFormat) ? "{0}" : captionFormat;
			return String.Format(captionFormat, key.Description, key.Amount, key.Stock is Currency ? price.Amount : key.Amount*price.Amount);
		}

		/// <summary>
		/// A localized name replaces Description and a localized format replaces key.Caption. A
		/// null culture falls back to the current UI culture, and names must not be null.
		/// </summary>
		public static String GetKeyCaption(HotKey key, PriceStack price, String defaultCaptionFormat, CultureInfo cultureInfo, LocaleTextList names) {
			cultureInfo = cultureInfo ?? Thread.CurrentThread.CurrentUICulture;
			LocaleEntry entry = names.GetText(cultureInfo);
			LocaleEntry entryF = key.HotKeyExtendedData.Formats.GetText(cultureInfo);
			String description = entry != null ? entry.Text : key.Description;
			String captionFormat = entryF != null ? entryF.Text : key.Caption;
			if (String.IsNullOrEmpty(captionFormat))
				captionFormat = defaultCaptionFormat;
			captionFormat = String.IsNullOrEmpty(captionFormat) ? "{0}" : captionFormat;
			return String.Format(captionFormat, description, key.Amount, key.Stock is Currency ? price.Amount : key.Amount * price.Amount);
		}

		/// <summary>
		/// Data for one button, filled by FillButtonInfo. Stock is the cash desk's account stock,
		/// while Key.Stock is the category it was found for.
		/// </summary>
		public class ButtonInfo {
			public PriceContext Context;
			public PriceStack Price;
			public HotKey Key;
			public AccountStock Stock;
			public CashDesk CashDesk;
			public Bitmap Image;
			public ImageLocation ImageLocation;
			public VertAlignment VAlignment;
			public HorzAlignment HAlignment;
			public Bitmap BackgroundImage;
			public bool ShowHotKeyImage;
			public Color ForeColor;
			public LocaleTextList LocaleNames;
			public List<Activity> Activities;
		}
	}
}
