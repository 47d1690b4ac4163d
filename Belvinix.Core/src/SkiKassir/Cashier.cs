/*
 * Turns check entries into transactions on a shared TransactionStack and adds paid-zone entry and
 * exit positions to the check. Most sell helpers first take the entry's money into the deposit
 * through SellMoney, unless the entry is on debt, and then add the sale itself to the same stack.
 * AddZoneInOut prices a zone pass, then either returns a new check entry or returns null and fills
 * a ZoneProperty for a final exit. ProcessZoneInOut later turns registered zone entries into enter
 * or exit sales. The methods share the cashier's TimeCheck, cash desk and its money, the client
 * and rule discounts, and the Check list.
 */
using System;
using System.Linq;
using BLToolkit.EditableObjects;
using Belvinix.Core.Composite;
using Belvinix.Core.Composite.Cashdesk;
using Belvinix.Core.Composite.Stirrup.Determination;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.CountGoods;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.Pos;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Properties;
using Belvinix.Core.Seller;
using Belvinix.Core.Seller.ParameterResolvers;
using Belvinix.Common;
using Belvinix.Core.SkiKassir;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;

namespace Belvinix.Core.SkiKassir
{
	/// <summary>
	///     Класс кассира
	/// </summary>
	public partial class Cashier
	{
		/// <summary>
		///     Построить продажу в композитном формате
		/// </summary>
		/// <param name="good">Продаваемый объект</param>
		/// <param name="payer">Плательщик</param>
		private void BuildSell(GoodsEntryEx good, SuperAccount payer, TransactionStack ts)
		{
			// A debt entry skips the deposit step, but its transaction builder still runs.
			if (!good.Debt)
			{
				SellMoney(good, payer, ts);
			}
			// The builder is chosen by the good's stock type. A type with no registered builder
			// throws CashierException instead of adding nothing.
			var transactionBuilder = TransactionStackBuilder.Default.Get(good.Good.StockType);
			if (transactionBuilder == null)
			{
				throw new CashierException("Unresolved good: " + good.Good.StockType);

			}
			// The builder's parameters are resolved from the entry together with the check time,
			// cash desk, this cashier, the payer and the geography.
			transactionBuilder.Build(ts, GoodsEntryExParameterResolver.Resolve(good, TimeCheck, CashDesk, this, payer, Geography));
		}

		/// <summary>
		/// Only the paid entry, paid exit and forced exit types count as zone goods.
		/// </summary>
		private static bool IsZone(GoodsEntryEx.TypeGood goodType)
		{
			return goodType == GoodsEntryEx.TypeGood.TGZonePaid || goodType == GoodsEntryEx.TypeGood.TGZonePaidOut ||
			       goodType == GoodsEntryEx.TypeGood.TGZonePaidOutByForce;
		}

		private void ProcessZoneInOut(GoodsEntryEx good,
			TransactionStack ts)
		{
			// Planned passes are skipped here; AddZoneInOut marks them with PlanPaidZone when
			// register is false.
			if (!IsZone(good.Typegood) || good.PlanPaidZone)
				return;

			// The discount card's owner is used only on exit, as the discounter.
			var discounter = DiscountCard != null ? DiscountCard.Owner : null;

			var client = good.Card.Owner;
			var isIn = good.Typegood == GoodsEntryEx.TypeGood.TGZonePaid;
			// The cast expects the PaidZoneDecideResult stored by AddZoneInOut or Zoneoutput; any
			// other value throws InvalidCastException.
			var result = (PaidZoneDecideResult) good.PaidZoneResultStorage;


			if (isIn)
			{
				SellPaidZoneEnter.Sell(CashDesk, client, good.Zone, result, good.RealPrice, true, TimeCheck, false, Geography, ref ts, result.AttendantAmount, good.PlaceId, good.ActivityId, good);
			}
			else
			{
				// The flag is set to true by Zoneoutput, which selects partial write-off;
				// otherwise everything is blocked when money runs short.
				var paidZoneNotEnoughPolitics = good.MoneyNotEnoughPolitics ? MoneyNotEnoughPolitics.PartlyWriteOff : MoneyNotEnoughPolitics.BlockAll;
				// The exit is charged RealPrice less the bonus, so a RealPrice of 500 with a
				// BonusAmount of 100 gives 400.
				SellPaidZoneExit.Sell(ref ts, CashDesk, client, good.Zone, result, discounter, good.CanAddBonus, 
					good.BonusAmountToAdd, good.BonusAmount, paidZoneNotEnoughPolitics, good.RealPrice - good.BonusAmount, 
						TimeCheck, false, Geography, result.AttendantAmount, good.PlaceId, good.ActivityId, good, false);
			}
		}

		/// <summary>
		///     Добавить события входа/выхода платной зоны
		/// </summary>
		/// <param name="clientCard">Карта клиента</param>
		/// <param name="paidZone">Платная зона</param>
		/// <param name="isIn">Вход/выход</param>
		/// <param name="register">Проводить ли транзакцию</param>
		/// <returns>Позиция чека или null, если проход не добавлен в чек</returns>
		public GoodsEntryEx AddZoneInOut(Card clientCard, PaidZone paidZone, bool isIn, bool register, EditableList<PaidZoneOption> listPaidZone, 
			out ZoneProperty zoneproperty)
		{
			// The out value must be set on every path, and it stays null whenever a check entry is
			// returned.
			zoneproperty = null;
			var discounter = DiscountCard != null ? DiscountCard.Owner : null;

			var activityId = 0;
			var placeId = 0;
			var pzo = listPaidZone.Find(a => a.ZoneId == paidZone.Id);

			// The activity and place are used only when the zone config has both set, so
			// ActivityId 7 with PlaceId 0 gives 0 for both. A null pzo also gives 0, and pzo is
			// read on the next line only when activityId is nonzero.
			activityId = pzo != null && pzo.ActivityId != 0 && pzo.PlaceId != 0 ? pzo.ActivityId : 0;
			placeId = activityId == 0 ? 0 : pzo.PlaceId;


			// This check comes after the two assignments above, which already tolerate a null pzo.
			if (pzo == null)
			{
				throw new Exception(Resources.Cashier_AddZoneInOut_NoZoneConfig);
			}
			// For an exit from a zone configured as OutputFinal, no check position is added unless
			// the pass is an attendant pass; closing checks and a ZoneProperty are produced
			// instead.
			var noneregzone = pzo.OutputFinal && !isIn;
			PaidZoneDecideResult decideResult;
			GoodsEntryEx.TypeGood goodType;
			// The discounter is passed to the tariff decision only for registered passes.
			var discounterStranded = register ? discounter : null;

			if (isIn)
			{
				decideResult = DecidePaidZoneEnter.Decide(CashDesk, clientCard.Owner, paidZone, discounterStranded, TimeCheck, false, false, Geography,
					placeId, activityId);

				goodType = GoodsEntryEx.TypeGood.TGZonePaid;
			}
			else
			{
				// A registered exit becomes a forced exit, while an unregistered exit stays a
				// plain paid exit.
				decideResult = DecidePaidZoneExit.Decide(CashDesk, clientCard.Owner, paidZone, discounterStranded, TimeCheck, false, false, Geography,
					placeId, activityId, false);
				// в зоне не регистрированный выход гость не сканит никакие карты
				goodType = register ? GoodsEntryEx.TypeGood.TGZonePaidOutByForce : GoodsEntryEx.TypeGood.TGZonePaidOut;
			}

			// If the tariff refuses the pass, nothing is added and an exception is thrown.
			if (!decideResult.PriceStack.Allow)
			{
				throw new CashierException(Resources.DenaidByTariff);
			}

			var isAttendantPass = decideResult.IsAttendantPass;
			// Zeroing the amount before it is read makes both zonePrice and realPrice 0 for
			// attendants.
			if (isAttendantPass)
			{
				decideResult.PriceStack.Amount = 0M;
			}

			var stack = decideResult.PriceStack;
		    var zonePrice = stack.Amount;
			var realPrice = zonePrice;

			// If Nashete returns a negative value, its size is added to the charged price but not
			// to realPrice. For example, a price of 300 and a Nashete result of -120 give a
			// zonePrice of 420 and a realPrice of 300.
			var summaAccount = Nashete(clientCard);
			if (summaAccount < 0 && !isAttendantPass)
			{
				zonePrice += Math.Abs(summaAccount);
			}

			stack.Amount = zonePrice;
			// The price context is given the same amount as the stack, so the fixed price matches
			// the increased zonePrice.
			if (decideResult.PriceContext != null)
			{
				/* дурка сиплюсофская, но иначе цена не играет при EditText
				 * понять, почему - статья http://social.msdn.microsoft.com/Forums/vstudio/en-US/3ff6a09c-30fa-4eb4-98b1-84f6806ec372/textbox-with-model-not-getting-updated
				 * а именно: "(obj.requiredField = "") // gets set, text valid but model is not updated"
				 */
				decideResult.PriceContext.FixedAmount = zonePrice;
			}

			// The sum of all MoneyPledge stocks held by the card owner. For example, a balance of
			// 200 and a pledge of 100 against a realPrice of 250 give a notEnoughAmount of 50.
			var zalog =
				clientCard.Owner.AccountStocks.FindAll<MoneyPledge>().Sum(a => a.Amount);

			// учитывается зарнее внесённый залог
			var notEnoughAmount = summaAccount + zalog - realPrice;

			// The closing checks run only for a final exit that is not an attendant pass.
			if (noneregzone && !isAttendantPass)
			{
				CheckClose(clientCard, notEnoughAmount);
			}

			// A registered pass is refused when EstZone returns a result for the same direction.
			// The message is built from the direction text.
			if (register && EstZone(isIn) != null)
			{
				var direction = isIn ? Resources.KassirForm_Entry : Resources.KassirForm_Exit;
				throw new CashierException(Resources.KassirForm_AlreadyPay + direction + Resources.KassirForm_InCheck);
			}

			GoodsEntryEx g = null;
			// Every pass except a non-attendant final exit becomes a check position.
			if (!noneregzone || isAttendantPass)
			{
				// The entry is priced at zonePrice, which includes any added debt.
				g = AddTovar(AccountStockMoney, clientCard, zonePrice, stack, decideResult.PriceContext, goodType, String.Empty);

				// An attendant pass is shown with no base price and no discount.
				if (isAttendantPass)
				{
					g.PriceBase.Amount = 0M;
					g.Discount = 0M;
				}

				// The type is set again after AddTovar, so the position carries the zone type.
				g.Typegood = goodType;

				ReformGoodForPaidZone(g, isIn, TimeCheck, paidZone);
				// RealPrice keeps the pure zone price without debt; ProcessZoneInOut sells the
				// pass using this value.
				g.RealPrice = realPrice;
				g.Zone = paidZone;
				g.PaidZoneResultStorage = decideResult;
				// Unregistered passes are marked as planned, and ProcessZoneInOut ignores them.
				g.PlanPaidZone = !register;
				g.PlaceId = placeId;
				g.ActivityId = activityId;

				return g;
			}

			// A final exit must be the only operation, so a check that already has positions is
			// rejected.
			if (Check.Count > 0)
			{
				throw new CashierException(Resources.Cashier_CheckNoEmpty);
			}

			zoneproperty = new ZoneProperty();
			zoneproperty.SummAccount = summaAccount;
			zoneproperty.ZonePrice = realPrice;
			zoneproperty.Zalog = zalog;
			zoneproperty.dresult = decideResult;

			var stirrups =
				clientCard.Owner.AccountStocks.Where(a => a.StockType == StockName.Stirrup);
			var servicePointMoney = _cashDesk.FindMoney();

			// VIP is true if any Stirrup stock has no open MoneyPledge detail in the currency of
			// the cash desk's money.
			zoneproperty.VIP = stirrups.Any(a => MoneyPledge.FindOpenDetail(clientCard.Owner.AccountStocks, servicePointMoney.Currency, a) == null);

			return null;
		}

		/// <summary>
		/// The checks run in this order: return denied while money is still owed, an active stored
		/// pledge, then CanClose. The first check that fails throws.
		/// </summary>
		private void CheckClose(Card c, decimal sum)
		{
			var client = c.Owner;
			if (client.DenyReturn && sum > 0)
			{
				throw new CashierException(Resources.Cashier_NoReturn);
			}

			var pledge = StoredPledgeController.GetActive(client);
			if (pledge != null)
			{
				// The cell number is formatted as a whole number with group separators.
				throw new CashierException(Resources.Cashier_NoClosePledge + pledge.CellNumber.ToString("n0"));
			}

			string error;
			if (!CanClose(c, out error, false))
			{
				throw new CashierException(error);
			}
		}

		/// <summary>
		///     Платная зона, при выходе определённое кол-во потуплений накладывается на значение скидки
		/// </summary>
		/// <param name="sum">Сумма платной зоны</param>
		/// <param name="c">Карта, скан которого сделал клиент</param>
		/// <param name="rzone">Платная зона, выход из которой сканируется</param>
		/// <param name="decideResult">Algorithm of calculation</param>
		public void Zoneoutput(decimal sum, Card c, PaidZone rzone,
			PaidZoneDecideResult decideResult)
		{
			// DT is used only when the decision has no price context. In that case a new context
			// is built for a count of 1, with DT as both of its times.
			var DT = DateTimeExtensions.Now;
			var priceContext = decideResult.PriceContext ??
			                   _priceManager.InitPriceContext(_cashDesk.Money.StockCategory, null, null,
				                   1, DT, DT, TimeCheck, null);
			// The caller's sum overrides the decided price.
			priceContext.FixedAmount = sum;
			// The position is always added as a forced exit.
			var ge = AddCheckEntry(AccountStockMoney, c, priceContext,
				GoodsEntryEx.TypeGood.TGZonePaidOutByForce);

			ReformGoodForPaidZone(ge, false, TimeCheck, rzone);

			ge.RealPrice = sum;
			ge.Zone = rzone;
			ge.PaidZoneResultStorage = decideResult;
			// The entry is not planned, so ProcessZoneInOut sells it. The money flag makes that
			// sale write off part of the amount when money is short.
			ge.PlanPaidZone = false;
			ge.MoneyNotEnoughPolitics = true;
		}

		/// <summary>
		/// The zone's localized name goes in brackets after the entry or exit text. The date is set
		/// only for exits.
		/// </summary>
		private static void ReformGoodForPaidZone(GoodsEntryEx good, bool zonein, DateTime dt, PaidZone zone)
		{
			var separator = "(" + LookupInterfaceManager.GetLocalizedOrDefaultName(zone, Resources.Culture) + ")";
			if (zonein)
			{
				good.Text = Resources.KassirForm_ForEntry + separator;
			}
			else
			{
				good.Text = Resources.KassirForm_ForExit + separator;
				good.DT = dt;
			}
		}
		
		/// <summary>
		///     Проверка чека (для ускорения проверяются только карточки)
		/// </summary>
		private void ValidateCheck()
		{
			// Only entries that carry a card are checked.
			var used = (from e in Check
				where e.Card != null
				select e.Card).ToList();
			// A self-join on Code keeps the pairs made of two different card objects, so any code
			// held by two cards throws.
			var duplicate = (from c1 in used
				join c2 in used on c1.Code equals c2.Code
				select new
				{
					c1,
					c2
				}
				into a
				where a.c1 != a.c2
				select a.c1).ToList();

			if (duplicate.Count != 0)
			{
				throw new CashierException(Resources.Cashier_ModelError);
			}
		}

		/// <summary>
		/// Sells the card through SellCardActivity, using the cashier's desk, organization, desk
		/// money and check time.
		/// </summary>
		private void SellCard(SuperAccount client, Card c, Money clientMoney, 
			decimal price, TransactionStack ts, ICheckDetailId goods = null)
		{
			SellCardActivity.Sell(ts, _cashDesk, _organization, client, c, clientMoney,
				_cashdeskMoney, price, TimeCheck, goods);
		}

		/// <summary>
		/// Hands out the card through GiveOutCardActivity, using the cashier's desk, organization,
		/// desk money and check time.
		/// </summary>
		private void GiveOutCard(SuperAccount client, Card c, Money clientMoney, decimal price, TransactionStack ts, ICheckDetailId goods = null)
		{
			GiveOutCardActivity.GiveOut(ts, _cashDesk, _organization, client, c, _cashdeskMoney, price, TimeCheck, goods);

		}

		/// <summary>
		///     Денежный оборот
		/// </summary>
		/// <param name="good">Товар</param>
		/// <param name="superAccount">Плательщик</param>
		private void SellCountGoods(GoodsEntryEx good, SuperAccount superAccount, TransactionStack ts)
		{
			var superForTransaction = superAccount;

			// If the entry carries a card, the transaction runs for that card's owner, with
			// CardKurs taking priority over Card. The deposit step still uses the original payer.
			if (good.CardKurs != null || good.Card != null)
			{
				superForTransaction = (good.CardKurs ?? good.Card).Owner;
				if (!good.Debt)
				{
					good.SetSuperAccount(superForTransaction);
					SellMoney(good, superAccount, ts);
				}
			}

			    var repay = good.Good;

				// An entry with no payer, no debt and no card is sold directly for cash.
				if (superAccount == null && !good.Debt && good.Card == null)
				{
					var magnitude = ClientDiscount != null ? DiscountSource.CardDiscount : DiscountSource.Rule;

					// The gross price is passed, so a Price of 90 with a Discount of 10 gives 100.
					SellGoodsForCash.Sell(ref ts, TimeCheck, 1, _cashdeskMoney, _cashDesk, repay,
						good.Price + good.Discount, ClientDiscount, RuleDiscount, magnitude, good.Discount, good);
				}
				else
				{
					// The count is fixed at 1, and the amount charged is the gross price less the
					// bonus. A debt entry pays anyway; otherwise a lack of money throws.
					const decimal count = 1;
					var somebody = superAccount ?? good.Client;

					SellGoodsForMoney.Sell(ts, _cashDesk, somebody, (CountGood) repay, count, good.Price + good.Discount, 
						count * (good.Price + good.Discount)-good.BonusAmount, good.Discount, good.BonusAmount,
						ClientDiscount, ClientDiscount != null ? DiscountSource.CardDiscount : DiscountSource.Rule , RuleDiscount, 
								good.CanAddBonus, good.BonusAmountToAdd,
						TimeCheck, false, good, good.Debt ? MoneyNotEnoughPolitics.PayAnyway : MoneyNotEnoughPolitics.Exception);
				}
			 
		}

		private void SellCountTicket(GoodsEntryEx good, SuperAccount superAccount, TransactionStack ts)
		{
			if (!good.Debt)
			{
				SellMoney(good, superAccount, ts);
			}

			// The gross price is Price plus Discount, and the amount charged is this price less
			// BonusAmount.
			var countTicketPrice = good.Price + good.Discount;
			var magnitude = ClientDiscount != null ? DiscountSource.CardDiscount : DiscountSource.Rule;
			
			// The discount card and rule are passed only when the entry has a positive discount.
			var ticketsToSell = good.Discount > 0 ? ClientDiscount : null;
			var rooles = good.Discount > 0 ? RuleDiscount : null;

			var defCashDesk = _cashDesk;
			var theGoodClient = good.Client;

			SellTicketForDeposit.Sell(ref ts,
				TimeCheck,
				defCashDesk,
				theGoodClient,
				good.Good as CountTicketTypeStock,
				countTicketPrice,
				good.SellDateTime,
				good.Schedules,
				theGoodClient.Money,
				countTicketPrice - good.BonusAmount,
				magnitude,
				rooles,
				ticketsToSell,
				good.Discount,
				defCashDesk.FindBonus(),
				superAccount ?? theGoodClient,
				good.BonusAmount,
				good.BonusAmountToAdd,
				good.CanPayBonus,
				good.CanAddBonus,
				false, good);
		}

		private void SellAbonement(GoodsEntryEx good, SuperAccount superAccount, TransactionStack ts)
		{
			if (!good.Debt)
			{
				SellMoney(good, superAccount, ts);
			}

			// A good that is not an AbonementTypeStock fails the cast, and a category that is not
			// an AbonementType throws CashierException.
			var goodAsAbonementType = (AbonementTypeStock) good.Good;


			var abonementType = goodAsAbonementType.StockCategory as AbonementType;
			if (abonementType == null)
			{
				throw new CashierException("Неверная категория стока");
			}

			var abonementAccessor = AbonementTypeAccessor.CreateInstance();
			// An abonement type that needs a place booking cannot be sold without booking info.
			var isAbonementOfTypeWhichNeedsBooking = abonementAccessor.CheckForBookingPlace(abonementType);
			var bookingInfos = good.ActivityBookingInfo;
			if (isAbonementOfTypeWhichNeedsBooking && bookingInfos == null)
			{
				var errorMessage = string.Format(Resources.Cashier_SellAbonement_UnableToSellWithoutBooking, abonementType.Name);
				throw new CashierException(errorMessage);
			}

			var countTicketPrice = good.Price + good.Discount;
			var defCashDesk = _cashDesk;
			var theGoodClient = good.Client;
			var sellingMoney = theGoodClient.Money;
		
			var amountMinutes = good.AmountMinutes;
			var magnitude = ClientDiscount != null ? DiscountSource.CardDiscount : DiscountSource.Rule;
			var abonementDiscount = good.Discount;
			var dicountCardOld = ClientDiscount;
			var discountRule = RuleDiscount;
			var bonusAmountToAdd = good.BonusAmountToAdd;
			var bonusAmount = good.BonusAmount;
			var canAddBonus = good.CanAddBonus;
			var canPayBonus = good.CanPayBonus;
			var schedules = good.Schedules;
			var entryOperationTime = TimeCheck;
			// Without a positive discount, the discount card and rule are not passed to the sale.
			if (abonementDiscount <= 0)
			{
				dicountCardOld = null;
				discountRule = null;
			}

			// A debt entry pays anyway, and any other entry is partly written off. The payer falls
			// back to the good's client.
			var abonementCreationResult = SellAbonementForDeposit.Sell(ref ts,
				entryOperationTime,
				defCashDesk,
				theGoodClient,
				goodAsAbonementType,
				countTicketPrice,
				good.SellDateTime,
				amountMinutes,
				schedules,
				sellingMoney,
				countTicketPrice - bonusAmount,
				decimal.Zero,
				good.Debt ? MoneyNotEnoughPolitics.PayAnyway : MoneyNotEnoughPolitics.PartlyWriteOff,
				magnitude,
				discountRule,
				dicountCardOld,
				abonementDiscount,
				defCashDesk.FindBonus(),
				superAccount ?? theGoodClient,
				bonusAmount,
				bonusAmountToAdd,
				canPayBonus,
				canAddBonus,
				false, good);

			
			// The booking is made after the abonement exists. It is paid from the created stock
			// with a zero amount, and no check detail is linked.
			if (bookingInfos != null)
			{
				const decimal activityAmount = decimal.Zero;

				var createdPlaceId = abonementCreationResult.Created;

				DecideBookingSellAndDiscount(good, ts, defCashDesk, theGoodClient, entryOperationTime, activityAmount, createdPlaceId, null);
			}
		}

		private void SellActivity(GoodsEntryEx good, SuperAccount superAccount, TransactionStack ts)
		{
			if (!good.Debt)
			{
				SellMoney(good, superAccount, ts);
			}

			var pay = good.PriceContext.Pay;
			var entryOperationTime = TimeCheck;
			var goodSellDateTime = good.SellDateTime;
			var client = good.Client;
			var defCashDesk = _cashDesk;

			// Abonement payments are rejected here because SellAbonement books them.
			if (pay.StockType == StockName.Abonement)
			{
				throw new InvalidOperationException("сейчас это делается в SellAbonement");
			}
			else
			{
				// Other activities are booked for the entry's price and paid from the client's
				// money.
				DecideBookingSellAndDiscount(good,
					ts,
					defCashDesk,
					client,
					entryOperationTime,
					good.Price,
					client.Money,
					good);
			}
		}

		private void DecideBookingSellAndDiscount(GoodsEntryEx good, TransactionStack ts, CashDesk sp, SuperAccount client,
			DateTime operationTime, decimal amount,
			AccountStock parentStockOfPayMean, ICheckDetailId goods = null)
		{
			var operationWasDone = false;
			const bool isForbooking = false;

			var activityBookingInfo = ActivityBookingInfoResult.Create(good);

			// The booking sale is decided first. The discount transfer below is added to the same
			// stack only when the discount is positive.
			BookingTransferController.DecideBookingSell(ref ts, sp, client, operationTime, activityBookingInfo,
				isForbooking, amount, parentStockOfPayMean, out operationWasDone, goods);

			var discount = good.Discount;
			if (discount > 0M)
			{
				// If there is no active discount, a null discount type is passed.
				var activeDiscountType = ActiveDiscount != null ? ActiveDiscount.DiscountType : null;
				BookingTransferController.DoDiscountMovingTrans(ts, sp, operationTime, activeDiscountType, client,
					discount);
			}
		}

		/// <summary>
		///     Приём денег в депозит
		/// </summary>
		/// <param name="superAccount">От кого получаем деньги</param>
		/// <param name="summa">Сумма</param>
		private void SellMoney(SuperAccount superAccount, decimal summa, TransactionStack ts)
		{
			// Deposits the given sum from the payer into the cash desk money, using regular audit
			// and the check time.
			AddToDeposit.Add(ts,
				_cashDesk,
				superAccount,
				_cashdeskMoney,
				summa,
				 CheckRightParam.RegularAudit
				,
				TimeCheck
				);
		}

		/// <summary>
		///     Продажа денег
		/// </summary>
		/// <param name="good">Что продаём</param>
		/// <param name="superAccount">Кому продаём</param>
		private void SellMoney(GoodsEntryEx good, SuperAccount superAccount, TransactionStack ts)
		{
			// The amount is Count times Price, so 2 at 150 gives 300.
			var amount = good.Count*good.Price;
			if (superAccount == null)
			{
				var parentStock = _cashDesk;
				// Bonus is credited only for card or card-kurs entries whose stock is a Card and
				// where CanAddBonus is set.
				var needToAddBonus = (good.Typegood == GoodsEntryEx.TypeGood.TGCard ||
				                      good.Typegood == GoodsEntryEx.TypeGood.TGCardKurs) &&
				                     ((TypableStockBase) good.Good).StockType == StockName.Card &&
				                     good.CanAddBonus;

				AddToDeposit.Add(ts,
					_cashDesk,
					good.Client,
					parentStock.FindMoney(),
					amount,

					 CheckRightParam.RegularAudit
					,
					TimeCheck,
					needToAddBonus,
					parentStock.FindBonus(),
					good.BonusAmountToAdd
					, good);
			}
			else
			{
				//Плательщик и получатель одно лицо 
				if (superAccount.Id == good.Client.Id)
				{

					// When payer and client are the same, no money moves. Zone1Form runs here for
					// a paid exit, and the early return keeps it from running a second time below.
					if (good.Typegood == GoodsEntryEx.TypeGood.TGZonePaidOut)
					{
						Zone1Form(good, ts); // в счёт платной зоны
					}
					return;
				}

				// The payer's money, less the bonus, is moved to the client, with the bonus passed
				// separately. For example, 300 with a bonus of 50 moves 250.
				AddToDepositFromClient.Add(ts,
					_cashDesk,
					superAccount.FindMoney(),
					good.Client,
					amount - good.BonusAmount,
					TimeCheck,
					superAccount.FindBonus(),
					good.BonusAmount, good,
					 CheckRightParam.RegularAudit);
			}
			// Reached after either of the other paths, so a paid exit is handled once whoever
			// pays.
			if (good.Typegood == GoodsEntryEx.TypeGood.TGZonePaidOut) // в счёт платной зоны
			{
				Zone1Form(good, ts);
			}
		}
	}
}
