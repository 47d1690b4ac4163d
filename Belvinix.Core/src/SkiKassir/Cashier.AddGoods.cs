/*
 * Builds the entries of the cashier's current check for goods, money, account closings and
 * paid-zone exits. The main AddTovar first checks the check state and the card. It then branches
 * on the entry type (closing, debt closing, money abonement) or on the stock type (storage,
 * electronic money, money, other). When the caller gives no price context, it builds one through
 * _priceManager, and it creates each entry through AddCheckEntry. ZonePay builds a fixed-amount
 * money entry for a zone exit and sends zero or negative sums to AddUnpaidTransactions. The
 * helpers scan Check for entries by type and card, and add a linked abonement or count-ticket
 * stock chosen by the card's media type.
 */
using System;
using System.Linq;
using Belvinix.Core.Data.Model.Pos;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Tariffs;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Controllers;
using Belvinix.Common;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Composite.Cashdesk;
using Belvinix.Core.Composite;
using MICashdesk = Belvinix.Core.Data.Model.ServicePoints.CashDesk;
using Belvinix.Core.Properties;

namespace Belvinix.Core.SkiKassir
{
	public partial class Cashier
	{
		/// <summary>
		/// Plain sale overload: when a sale time is given, the price context window is moved to
		/// start at that time with its length kept. It then delegates with type Sale, an empty
		/// comment and withPersInfo false. Example: a context of 10:00–12:00 with sale time 14:00
		/// becomes 14:00–16:00, with Time 14:00.
		/// </summary>
		public GoodsEntryEx AddTovar(AccountStock good,
									Card c,
									decimal count,
									PriceStack price,
									PriceContext pc,
									PersonalInfo pi = null,
									DateTime? saleDateTime = null)
		{
			Belvinix.Core.Data.Model.Tariffs.PriceContext newPriceContext = pc;

			// The duration is taken before From is overwritten, so the window length survives the
			// shift.
			TimeSpan timeSpan = TimeSpan.Zero;
			if (pc != null)
				timeSpan = pc.To - pc.From;

			if (saleDateTime.HasValue && newPriceContext != null)
			{
				newPriceContext.From = saleDateTime.Value;
				newPriceContext.To = saleDateTime.Value + timeSpan;
				newPriceContext.Time = saleDateTime.Value;
			}

			return AddTovar(good, c, count, price, newPriceContext, GoodsEntryEx.TypeGood.Sale, string.Empty, false, pi, saleDateTime);
		}

		/// <summary>
		/// Добавление товара в чек
		/// </summary>
		/// <param name="c">Карта</param>
		/// <param name="count">Количество товара</param>
		public GoodsEntryEx AddTovar(AccountStock good, 
									Card c,
									decimal count,
									PriceStack price,
									PriceContext pc,
									GoodsEntryEx.TypeGood typegood,
									string comment,
									bool withPersInfo = true,
									PersonalInfo pi = null,
									DateTime? sellDateTime = null,
									bool withoutcategory = false,
									bool isAddDebt = true)
		{
			GoodsEntryEx newEntry = null;

			if (EstCloseAccount())
			{
				throw new CashierException(Resources.Cashier_DublClose);
			}

			// Every stock type except electronic money needs a card that can be registered and
			// that is not a committed discount card. Electronic money may be added without a card.
			if (good.StockType != StockName.Electronate_Money)
			{
				if (c == null)
				{
					throw new CashierException(Resources.Cashier_NullCard);
				}

				if (CanNotRegisterCard(c))
				{
					throw new CashierException(Resources.Cashier_NoClient3);
				}

				if (c.IsCommitted && c.IsDiscount)
				{
					throw new CashierException(Resources.Cashier_DiscountCard);
				}
			}

			// One "now" value is shared by the closing branches and serves as the default From/To
			// for sales.
			DateTime DTPC = DateTimeExtensions.Now;
			// Account closing is refused while the owner has any paid-zone visit with a positive
			// Amount. A negative closing sum is clamped to 0 in the price context, but Sum_Close
			// keeps the raw value. Example: closeSum -50 gives a context amount of 0 and Sum_Close
			// -50.
			if (typegood == GoodsEntryEx.TypeGood.Close)
			{
				if (c.IsNotCommitted || !c.Owner.IsOperatable)
				{
					throw new CashierException(Resources.Cashier_NoClient4);
				}

				if (c.Owner.FindAll<PaidZoneVisit>().FirstOrDefault(v => (v.Amount > 0)) != null)
				{
					throw new CashierException(Resources.Cashier_NoClose1);
				}

				try
				{
					decimal closeSum = SummaFromStock(c.Code);
					var pcClose = _priceManager.InitPriceContext(_cashDesk.Money.StockCategory,
																				 null,
																				 null,
																				 closeSum > 0 ? closeSum : 0,
																				 DTPC, DTPC, TimeCheck, null, false);

					newEntry = AddCheckEntry(_cashdeskMoney, c, pcClose, GoodsEntryEx.TypeGood.Close);
					newEntry.Sum_Close = closeSum;
					AddUnpaidTransactions(newEntry);
				}
				catch (CashierException ex)
				{
					throw new CashierException(ex.Message);
				}
				catch (PriceManagerException pmex)
				{
					throw new CashierException(pmex.Message, pmex);
				}

				return newEntry;
			}

			// Debt closing returns null without adding anything if the check already has a
			// CloseDovorTime entry for this card. It adds a zero-amount entry only when the
			// owner's money balance is negative; a null Money counts as 0, so nothing is added.
			if (typegood == GoodsEntryEx.TypeGood.CloseDovorTime)
			{
				if (EstResetAccount(c))
					return newEntry;

				if (c.IsNotCommitted || !c.Owner.IsOperatable)
				{
					throw new CashierException(Resources.Cashier_NoClient4);
				}

				Money mc = c.Owner.Money;
				decimal monsum = mc != null ? mc.Amount : 0;

				if (monsum < 0)
				{
					try
					{
						var pcClose = _priceManager.InitPriceContext(mc.StockCategory, null, null,
										 0, DTPC, DTPC, TimeCheck, null, false);

						newEntry = AddCheckEntry(_cashdeskMoney, c, pcClose, GoodsEntryEx.TypeGood.CloseDovorTime);
						newEntry.Text = Resources.Cashier_AddTovar_DeptClosing;
						AddUnpaidTransactions(newEntry);
					}
					catch (CashierException ex)
					{
						throw new CashierException(ex.Message);
					}
					catch (PriceManagerException pmex)
					{
						throw new CashierException(pmex.Message, pmex);
					}
				}

				return newEntry;
			}

			// A money abonement is handled entirely by Insert_Card with the caller's comment and
			// flags, so the stock-type switch below is skipped.
			if (typegood == GoodsEntryEx.TypeGood.MoneyAbonement)
			{
				try
				{
					newEntry = Insert_Card(c, comment, false, pc, withPersInfo, pi, true, withoutcategory);
				}
				catch (CashierException ex)
				{
					throw new CashierException(ex.Message);
				}

				return newEntry;
			}

			// Insert_Card runs first, except for electronic money without a card. In the Storage,
			// Electronate_Money and Money branches the goods entry then replaces it as the
			// returned value; the default branch replaces it only when pc is given.
			try
			{
				if (good.StockType != StockName.Electronate_Money || c != null)
				{
					newEntry = Insert_Card(c, string.Empty, true, pc, false, pi, false, false);
					if (newEntry != null)
					{
						newEntry.SellDateTime = sellDateTime;
					}
				}

				PriceContext newPc;

				switch (good.StockType)
				{
					// A given sale time replaces both the From/To moment and the tariff time. The
					// default context has amount 1 and is priced for the card owner, whose card
					// was required above.
					case StockName.Storage:
						{
							DateTime dtPriceContext = TimeCheck;
							
							DateTime PriceContextDT = DTPC;
							
							if (sellDateTime != null)
							{
								PriceContextDT = sellDateTime.Value;
								dtPriceContext = sellDateTime.Value;
							}

							newPc = pc ?? _priceManager.InitPriceContext(good.StockCategory,
																				 null,
																				 null,
																				 1.0m,
																				 PriceContextDT, PriceContextDT, dtPriceContext, c.Owner, false);

							newEntry = AddCheckEntry(good, c, newPc, GoodsEntryEx.TypeGood.Sale);
						}

						break;
					case StockName.Electronate_Money:
						{
							DateTime dtPriceContext = TimeCheck;

							DateTime PriceContextDT = DTPC;

							if (sellDateTime != null)
							{
								PriceContextDT = sellDateTime.Value;
								dtPriceContext = sellDateTime.Value;
							}

							// The owner is passed to pricing only when there is a card and its
							// owner is operatable; otherwise pricing gets null.
							SuperAccount su = null;

							if (c != null && c.Owner.IsOperatable)
							{
								su = c.Owner;
							}

							newPc = pc ?? _priceManager.InitPriceContext(good.StockCategory,
																				 null,
																				 null,
																				 1.0m,
																				 PriceContextDT, PriceContextDT, dtPriceContext, su, false);

							newEntry = AddCheckEntry(good, c, newPc, GoodsEntryEx.TypeGood.Sale);
						}

						break;
					// For money, the context is in the cash desk currency and its amount is fixed
					// to count. For MoneyNash or MoneyNashExceed with isAddDebt and a negative
					// Nashete(c), that value is added and the entry is registered as unpaid.
					// Example: count 500 and Nashete -200 give FixedAmount 300.
					case StockName.Money:
						newPc = pc ?? _priceManager.InitPriceContext(_cashDesk.Money.Currency,
																			 null,
																			 null,
																			 1.0m,
																			 DTPC, DTPC, TimeCheck, null, false);
						newPc.FixedAmount = count; // для денег только фиксированность в бланке.чек клиента.

						decimal nashDecimal = Nashete(c);
						bool isNash = nashDecimal < 0
						              && (typegood == GoodsEntryEx.TypeGood.MoneyNash
						                  || typegood == GoodsEntryEx.TypeGood.MoneyNashExceed);

						if (isNash && isAddDebt)
						{
							//прибавить удерживаемый залог
							newPc.FixedAmount = count + nashDecimal;
						}

						// These are the same types that NewCard(item) tests for. They are recorded
						// as Sale; any other type keeps typegood.
						if (typegood == GoodsEntryEx.TypeGood.MoneyCard
						    || typegood == GoodsEntryEx.TypeGood.MoneyRemoteControl
						    || typegood == GoodsEntryEx.TypeGood.MoneyAbonement
							|| typegood == GoodsEntryEx.TypeGood.MoneyBackTicket)
						{
							newEntry = AddCheckEntry(_cashdeskMoney, c, newPc, GoodsEntryEx.TypeGood.Sale);
						}
						else
						{
							newEntry = AddCheckEntry(_cashdeskMoney, c, newPc, typegood);
						}

						if (isNash && isAddDebt)
						{
							AddUnpaidTransactions(newEntry);
						}

						break;
					// Other stock types are added only when the caller supplied a price context.
					// Badge stock is then retyped as Badge.
					default:
						if (pc != null)
						{
							newEntry = AddCheckEntry(good, c, pc, GoodsEntryEx.TypeGood.Sale);
							if (newEntry != null)
							{
								newEntry.SellDateTime = sellDateTime;

								if (good.StockType == StockName.Badge)
								{
									newEntry.Typegood = GoodsEntryEx.TypeGood.Badge;
								}
							}
						}
						break;
				}
			}
			catch (Exception ex)
			{
				// On any failure, RemovZalog runs for the card. A CashierException is rethrown
				// with its stack; anything else is wrapped, keeping the original as the inner
				// exception.
				if (c != null)
				{
					RemovZalog(c.Code);
				}

				if (ex is CashierException)
					throw;

				throw new CashierException(ex.Message, ex);
			}

			// SellDateTime is set on whichever entry is returned, including Storage, electronic
			// money and Money entries, which the switch did not set.
			if (newEntry != null)
			{
				newEntry.SellDateTime = sellDateTime;					
			}

			return newEntry;
		}
		#region Зоны
		/// <summary>
		/// For Close, the amount is max(sum, 0). Otherwise a positive sum is used as is, and a
		/// non-positive one becomes min(zoneprice, -sum). Example: sum -30 with zoneprice 50 gives
		/// 30, and sum -80 gives 50. The same total is the context amount and the FixedAmount.
		/// </summary>
		public GoodsEntryEx ZonePay(decimal sum, Card c,
									GoodsEntryEx.TypeGood typegood,
									decimal zoneprice,
									PaidZone rzone,
									PaidZoneDecideResult dresult)
		{
			DateTime TimePC = DateTimeExtensions.Now;
			try
			{
				decimal total;

				if (typegood == GoodsEntryEx.TypeGood.Close)
				{
					total = sum > 0 ? sum : 0;
				}
				else
				{
					total = sum > 0 ? sum : Math.Min(zoneprice, -sum);
				}

				var pc = _priceManager.InitPriceContext(
					_cashDesk.Money.StockCategory,
					null,
					null,
					total,
						TimePC, TimePC, TimeCheck, null, false);

				pc.FixedAmount = total;
				GoodsEntryEx newEntry = AddCheckEntry(_cashdeskMoney, c, pc, typegood);

				if (typegood == GoodsEntryEx.TypeGood.Close)
				{
					newEntry.Sum_Close = sum;
				}
				else
				{
					// Non-closing entries carry the zone, the decision result and the planned-exit
					// flag. Zone1Form acts only on entries whose Zone is set.
					ReformGoodForPaidZone(newEntry, false, TimeCheck, rzone);
					newEntry.RealPrice = zoneprice;
					newEntry.Zone = rzone;
					newEntry.PaidZoneResultStorage = dresult;
					newEntry.PlanPaidZone = true;
					newEntry.MoneyNotEnoughPolitics = true;
				}

				// A positive sum is returned as is. Otherwise the entry goes to
				// AddUnpaidTransactions while its type reads Close, and the caller's type is
				// restored afterwards.
				if (sum > 0)
				{
					return newEntry;
				}

				//внест в неоплату
				newEntry.Typegood = GoodsEntryEx.TypeGood.Close;
				AddUnpaidTransactions(newEntry);
				newEntry.Typegood = typegood;
				return newEntry;
			}
			catch (CashierException ex)
			{
				throw new CashierException(ex.Message);
			}
			catch (PriceManagerException pmex)
			{
				throw new CashierException(pmex.Message, pmex);
			}
		}
		#endregion

		#region Вспомогательные методы

		/// <summary>
		/// Проверка наличия типа операции в чеке
		/// </summary>
		/// <param name="c">Карта</param>
		/// <returns></returns>
		public bool EstResetAccount(Card c)
		{
			return Est(GoodsEntryEx.TypeGood.CloseDovorTime, c);
		}

		/// <summary>
		/// Проверка наличия типа операции в чеке
		/// </summary>
		/// <param name="T">Тип продукта</param>
		/// <returns></returns>
		public bool Est(GoodsEntryEx.TypeGood T, Card c)
		{
			// Linear scan that returns true at the first entry matching both the type and the card
			// code; c must not be null.
			foreach (GoodsEntryEx item in Check)
			{
				if (item.Typegood == T)
				{
					if (item.CardCode == c.Code)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// проверка есть ли в чеке по зоне закрытие или продолжение
		/// </summary>
		/// <param name="zonein"></param>
		/// <returns></returns>
		public GoodsEntryEx EstZone(bool zonein)
		{
			// With zonein, returns the first Resume entry; otherwise the first MoneyNash or
			// MoneyNashExceed entry. Returns null if none is found.
			if (zonein)
			{
				return Check.FirstOrDefault(v => v.Typegood == GoodsEntryEx.TypeGood.Resume);
			}
			return Check.FirstOrDefault(v => v.Typegood == GoodsEntryEx.TypeGood.MoneyNash 
										|| v.Typegood == GoodsEntryEx.TypeGood.MoneyNashExceed);
		}

		/// <summary>
		/// Оформление планового выхода из платной зоны
		/// </summary>
		private void Zone1Form(GoodsEntryEx good, TransactionStack ts)
		{
			// Does nothing without a zone. DoPlanExit receives the entry time by ref with
			// saleByOperator false, and the possibly changed time is written back to DT.
			if (good.Zone != null)
			{
				DateTime curT = good.DT;
				bool saleByOperator = false;
				PlanPaidZoneExit.DoPlanExit(ts, good.Client, ref curT, _cashDesk, good.Zone, saleByOperator,
					good);
				good.DT = curT;
			}
		}

		#endregion

		#region Карты
		/// <summary>
		/// Новая карта
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public bool NewCard(GoodsEntryEx item)
		{
			return item.Typegood == GoodsEntryEx.TypeGood.MoneyCard
				   || item.Typegood == GoodsEntryEx.TypeGood.MoneyRemoteControl
				   || item.Typegood == GoodsEntryEx.TypeGood.MoneyAbonement
				   || item.Typegood == GoodsEntryEx.TypeGood.MoneyBackTicket;
		}

		public bool NewCard(GoodsEntryEx item, Card card)
		{
			return NewCard(item) && card.Code == item.CardCode;
		}

		public bool NewCard(GoodsEntryEx item, string code)
		{
			return NewCard(item) && code == item.CardCode;
		}

		/// <summary>
		/// Является ли карта картой клиента
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		public bool IsClient(Card c)
		{
			return !c.Owner.IsBlocked && !c.IsDiscount;
		}
		/// <summary>
		/// Нужно ли оформить привязанную карту абонемента или группового билета
		/// </summary>
		public void AddLinkedStock(Card c)
		{
			Belvinix.Core.Data.Model.Base.AccountStock linkedStock = null;

			// A LinkedCategoryId of 0 means no linked stock. Only AbonementType and
			// CountTicketType categories with a stock found for this cash desk lead to an entry;
			// otherwise the method returns without adding anything.
			if (c.MediaType.LinkedCategoryId == 0) 
				return;

			using (DbManager dbManager = new DbManager())
			{
				var linkedCategory =
					DataAccessor.CreateInstance<CategoryAccessor>(dbManager).SelectByKey(
						c.MediaType.LinkedCategoryId);

				if (linkedCategory is AbonementType)
				{
					linkedStock = AccountStockHelper.FindAccountStockWithPrimaryProperty<AbonementTypeStock>(
						CashDesk, linkedCategory, null);
				}

				if (linkedCategory is CountTicketType)
				{
					linkedStock = AccountStockHelper.FindAccountStockWithPrimaryProperty<CountTicketTypeStock>(
						CashDesk, linkedCategory, null);
				}

				if (linkedStock == null)
					return;

				try
				{
					DateTime TimePC = DateTimeExtensions.Now; //для выбора тарифа
					var pc = _priceManager.InitPriceContext(linkedStock.StockCategory,
						null,
						null,
						1m,
						TimePC, TimePC, TimeCheck, c.Owner, false);

					decimal amountInMinutes = 0m;

					// For abonements, the window runs from now to now plus DefaultAmountInMinutes,
					// cut to whole minutes; for example, 90 gives now+1:30. Count tickets keep the
					// default context and record AmountMinutes 0.
					if (linkedCategory is AbonementType)
					{
						pc.From = TimePC;
						var ast = (AbonementTypeStock) linkedStock;
						amountInMinutes = ast.AbonementType.DefaultAmountInMinutes;
						var ts = new TimeSpan(0, (int) amountInMinutes, 0);
						pc.To = pc.From + ts;
					}

					GoodsEntryEx newEntry = AddCheckEntry(linkedStock, c, pc, GoodsEntryEx.TypeGood.Sale);

					newEntry.AmountMinutes = amountInMinutes;
					newEntry.Linked = true;
				}
				catch (PriceManagerException pmex)
				{
					throw new CashierException(pmex.Message, pmex);
				}
			}
		}
		#endregion

	}
}
