/*
 * Sells goods from the current check, totals check entries per card or per owning account, and
 * builds the two printable receipts from the shared _check list. It also adds a card to the check
 * as a sale or a pledge, removes entries and pledges again, and computes the amount due when an
 * account is closed. The receipt builders read _check after it has been filled and store their
 * results in _printCheck and _printCheck2. Card insertion may take the next strict-ticket number
 * from Reel, and pledge removal recalculates Reel and the discount rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Pos;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.Resources;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.StrictTickets;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.Users;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.Controllers;
using Belvinix.Core.Properties;
using Belvinix.Core.Composite.Cashdesk;
using System.ServiceModel;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Composite;
using GoodsEntry = Belvinix.Core.Data.Model.Pos.GoodsEntry;

using DateTime = System.DateTime;

namespace Belvinix.Core.SkiKassir
{
    public partial class Cashier
    {
        // процедура продажи
        private void SellResource(GoodsEntryEx good, SuperAccount superAccount, TransactionStack ts)
        {
            // Money is taken through SellMoney only for goods not sold on debt; debt goods go
            // straight to recording the resource sale.
            if (!good.Debt)
                SellMoney(good, superAccount, ts);

            // The price passed on is reduced by the bonus part when bonus payment is allowed, e.g.
            // Price 500 with BonusAmount 100 and CanPayBonus gives 400; without CanPayBonus it
            // stays 500.
            SellResourceActivity.Sell(
                ts,
                CashDesk,
                good.Client,
                good.Good as ResourceStockBase,
                good.Price - (good.CanPayBonus ? good.BonusAmount : 0),
                ActiveDiscount,
                ClientDiscount != null,
                good.Discount,
                SkiObjectsHelper.Bonus,
                good.CanAddBonus,
                good.CanPayBonus,
                good.BonusAmountToAdd,
                good.BonusAmount,
                good.From,
                good.To,
                good.PaidTo,
                good.PriceContext,
                good.Span,
                TimeCheck, 
                BookingMode.PreDecided,
                good);
        }

        // сумма покупок по выбранному клиенту на выбранной карте
        public decimal SumGoodEx(List<GoodsEntryEx> check, Card c)
        {
            // For a committed card with an operatable owner, entries are matched by the owner's
            // account Id, so goods on any card of the same account count; otherwise only entries
            // with the same card code are summed. Unlike SumGood, every kind of entry is included.
            return c.IsCommitted && c.Owner.IsOperatable
                                 ? check.Where(good => good.Card != null && good.Card.IsCommitted && ((SuperAccount) good.Card.Owner).Id == ((SuperAccount) c.Owner).Id).Sum(good => good.Price)
                                 : check.Where(good => good.CardCode == c.Code).Sum(good => good.Price);
        }

        // Сумма покупок по выбранному клиенту на выбранной карте
        public decimal SumGood(List<GoodsEntryEx> _check, Card c, bool vse)
        {
            decimal res = 0;
            foreach (GoodsEntryEx item in _check)
            {
                // An entry counts as a resource only when its stock type is Resource and its type
                // is one of the five resource-like kinds listed.
                var resource = item.Good.StockType == StockName.Resource //стартовый наборы абонементов
                               && (item.Typegood == GoodsEntryEx.TypeGood.Resource || item.Typegood == GoodsEntryEx.TypeGood.SkiPassGivenOut || item.Typegood == GoodsEntryEx.TypeGood.ResourceGroup
                                   || item.Typegood == GoodsEntryEx.TypeGood.PackageResourcePart || item.Typegood == GoodsEntryEx.TypeGood.PackageDeprecatedResource);
                // Same grouping rule as SumGoodEx, but here the entry's own card owner must also
                // be operatable for it to match by account.
                if (c.IsCommitted && c.Owner.IsOperatable)
                {
                    // With vse true every matching entry is added; with vse false only resource
                    // entries are.
                    if (item.Card != null && item.Card.IsCommitted && ((Card)item.Card).Owner.IsOperatable && ((SuperAccount)item.Card.Owner).Id == ((SuperAccount)c.Owner).Id && (vse || resource))
                        res += item.Price;
                }
                else
                {
                    // Uncommitted or non-operatable cards fall back to matching by card code.
                    if (item.CardCode == c.Code && (vse || resource))
                        res += item.Price;
                }
            }
            return res;
        }

        /// <summary>
        /// Adds up the Summa of list entries whose card code matches; a null list yields 0.
        /// </summary>
        private decimal SumListSA(List<SuperAccountSumm> ListSA, string CardCode)
        {
            if (ListSA != null)
                return ListSA.Sum(_s => _s.card.Code == CardCode ? _s.Summa : 0);
            else
                return 0;
        }

		/// <summary>
		/// Builds the second receipt from barcode-card entries only, with a single cash payment,
		/// and returns true when at least one entry was added.
		/// </summary>
		public bool VCheck2(string shablonPrice = "", string textPrice = "")
		{
			_printCheck2 = new Check();
			bool ret = false;
			foreach (GoodsEntryEx item in _check)
	        {
		        // Entries without a card code or card object cannot appear on this receipt.
		        if (string.IsNullOrEmpty(item.CardCode) || item.Card == null)
			        continue;

		        if (item.Card.MediaType.CodeEmitType != CodeEmit.BarCode)
			        continue;

		        // Only resource entries and entries for which IsNotCardSellOrPledge returns false
		        // pass this test.
		        if (item.Typegood == GoodsEntryEx.TypeGood.Resource || !item.IsNotCardSellOrPledge())
		        {
					if (item.IsCardSellOrPledge())
					{
						bool yes = false;
						// The lambda ORs over the whole check, so yes becomes true if any Resource
						// entry carries the same card code; the card sale or pledge entry is then
						// left out and the card shows up only through its resource.
						_check.ForEach(a => yes = yes || item.CardCode == a.CardCode && a.Typegood == GoodsEntryEx.TypeGood.Resource);
						if (yes)
							continue;
					}

					_printCheck2.Add(item);
					ret = true;
		        }
	        }
			// The cash payment is added after the loop so that Sum already includes every added
			// entry.
			_printCheck2.AddPay(PayerType.Cash, _printCheck2.Sum);
			FormTimePattern(_printCheck2);
			FormSpecPrice(_printCheck2, shablonPrice, textPrice);
			return ret;
		}

		private void FormSpecPrice(Check printcheck, string shablonPrice, string textPrice)
		{
			foreach(GoodsEntryEx _item in printcheck)
			{
				try
				{
					// Zero-priced entries get textPrice; others are formatted with the template,
					// e.g. "{0:n2}" with 150 gives "150.00". A template that String.Format rejects
					// throws, and the catch leaves that entry's SpecPrice unchanged.
					_item.SpecPrice = _item.Price == 0 ? textPrice : String.Format(shablonPrice, _item.Price);
				}
				catch (Exception)
				{
					continue;
				}
			}
		}

		/// <summary>
		/// Builds the main receipt: payments by type, the payer card and per-entry projected
		/// account balances in SumAccount, then the payer summary and future balances for the extra
		/// accounts.
		/// </summary>
		public void VCheck(decimal SumFromShet, List<SuperAccountSumm> ListSA, decimal SummaNal, decimal SummaBn, decimal SummaDano, Card Card, decimal Bonus, decimal BonusToAdd, bool Sell, decimal DopCurrency, List<StateCheckPayType> ListDopCurrency, string shablonPrice = "", string textPrice = "")
        {
            #region Формирование оплат

            _printCheck = new Check();
            // All four payment types are added even when their amount is zero.
            _printCheck.AddPay(PayerType.Cash, SummaNal);
            _printCheck.AddPay(PayerType.Cashless, SummaBn);
            _printCheck.AddPay(PayerType.Account, SumFromShet);
            _printCheck.AddPay(PayerType.Bonus, Bonus);
            if (ListDopCurrency != null)
            {
                // Extra-currency payments are split into slot 4 for entries passing Fisc and slot
                // 5 for entries passing NoFisc, each summing FromAccount.
                _printCheck.AddPay(4, ListDopCurrency.Sum(a => Fisc(a)? a.FromAccount : 0));
                _printCheck.AddPay(5, ListDopCurrency.Sum(a => NoFisc(a) ? a.FromAccount : 0));
            }

            _printCheck.BonusToAdd = BonusToAdd;
            _printCheck.Dano = SummaDano;
            _printCheck.PayerCard = Card;
            // SumDiscount starts at zero and grows by each entry's Discount, but only in sell
            // mode.
            _printCheck.SumDiscount = 0;
            _printCheck.ListSA = ListSA;
            _printCheck.ListDopCurrency = ListDopCurrency;
            foreach (GoodsEntryEx item in _check)
            {
                if (Sell)
                {
                    _printCheck.SumDiscount += item.Discount;
                    decimal orgDolg = 0;
                    if (!item.Debt)
                    {
                        if (item.Good != null && item.Good.StockType == StockName.Resource
                            && (item.Typegood == GoodsEntryEx.TypeGood.Resource || item.Typegood == GoodsEntryEx.TypeGood.SkiPassGivenOut || item.Typegood == GoodsEntryEx.TypeGood.ResourceGroup
                                || item.Typegood == GoodsEntryEx.TypeGood.PackageResourcePart || item.Typegood == GoodsEntryEx.TypeGood.PackageDeprecatedResource))
                        {
                            // For a non-debt resource entry the balance starts as the resource
                            // total on that card plus the owner's current money. Example:
                            // resources 300 and money 1000 give 1300.
                            orgDolg = item.Card != null ? SumGood(_check, item.Card, false) : 0;
                            if (item.Card != null)
                            {
                                decimal money = item.Card.Owner.Money != null ? item.Card.Owner.Money.Amount : 0;
                                orgDolg += money;

                                // When this entry's card is the payer card, the amount paid from
                                // the account and the whole ListSA total are taken off; e.g. 1300
                                // minus SumFromShet 200 and ListSA 0 leaves 1100.
                                if (Card != null && Card.Code == item.CardCode)
                                    orgDolg -= SumFromShet + (ListSA != null ? ListSA.Sum(_s => _s.Summa) : 0);
                                // Then whatever ListSA records against this card code is
                                // subtracted as well.
                                orgDolg -= SumListSA(ListSA, item.CardCode);
                            }
                        }
                    }
                    else
                    {
                        // For debt entries all goods on the card are counted and subtracted from
                        // the money: money 1000 and goods 300 give 700.
                        orgDolg = item.Card != null ? SumGood(_check, item.Card, true) : 0;
                        if (item.Card != null)
                        {
                            decimal money = item.Card.Owner.Money != null ? item.Card.Owner.Money.Amount : 0;
                            orgDolg = money - orgDolg;
                        }
                    }
                    item.SumAccount = orgDolg;
                }
                else
                {
                    // Outside sell mode only resource entries and entries with ToAccount get a
                    // balance, computed by shet, except ResourceFromAccount entries, which keep
                    // theirs.
                    if (item.Good.StockType == StockName.Resource || item.ToAccount)
                    {
                        if (item.Typegood != GoodsEntryEx.TypeGood.ResourceFromAccount)
                            item.SumAccount = shet(item, _check);
                    }
                }

                // Every entry is added to the receipt whether or not its balance was set.
                _printCheck.Add(item);
            }

            if (Card != null)
            {
                // In sell mode the payer summary is money plus the card's resource total, minus
                // SumFromShet, plus the ListSA total; e.g. 1000 + 300 − 200 + 50 gives 1150.
                decimal orgMoney = Card.Owner.Money == null ? 0 : Card.Owner.Money.Amount;
                decimal orgDolg = SumGood(_check, Card, false);
                if (Sell)
                    _printCheck.SummAccount = orgMoney + orgDolg
                                              - SumFromShet + (ListSA != null ? ListSA.Sum(_s => _s.Summa) : 0);
            }

            if (ListSA != null)
            {
                // Each extra account's future balance is its balance minus the amount it pays plus
                // resources on its card: 500 − 100 + 200 gives 600.
                ListSA.ForEach(_s => _s.AccountSummaFuture = _s.AccountSumma - _s.Summa + SumGood(_check, _s.card, false));
            }

            #endregion
			// Time patterns and price texts are applied only after all entries are on the receipt.
			FormTimePattern(_printCheck);
			FormSpecPrice(_printCheck, shablonPrice, textPrice);
        }

        /// <summary>
        /// Sums over entries with the same card code: non-resource ToAccount entries add their
        /// price, Resource entries subtract theirs, and the owner's money is added. Example: money
        /// 100, top-up 500, resource 200 gives 400. ite.Card must not be null.
        /// </summary>
        private decimal shet(GoodsEntryEx ite, List<GoodsEntryEx> check)
        {
            decimal dolg = 0;
            foreach (GoodsEntryEx item in check)
            {
                if (item.CardCode != ite.CardCode) continue;
                if (item.Good.StockType != StockName.Resource && item.ToAccount) dolg = dolg + item.Price;
                if (item.Good.StockType == StockName.Resource && item.Typegood == GoodsEntryEx.TypeGood.Resource) dolg = dolg - item.Price;
            }
            decimal money = ite.Card.Owner.Money != null ? ite.Card.Owner.Money.Amount : 0;
            return money + dolg;
        }

        // Коментарий необходим для пополнения банковскими картами
        public GoodsEntryEx Insert_Card(Card c, string comment, bool zalog, PriceContext pc = null, bool bindingPersInfo = true, PersonalInfo piClient = null, bool onlyCard = false, bool withoutcategory = false)
        {
            // A null card is rejected before any check lookup.
            if (c == null) throw new CashierException(Resources.Cashier_UnknownCard);

            // A card code already in the check is a duplicate; in pledge mode the call returns
            // null silently instead of throwing.
            if (_check.Exists(good => good.CardCode == c.Code))
            {
                if (zalog)
                    return null;
                throw new CashierException(Resources.Cashier_DublCard);
            }

            // Uncommitted non-barcode cards are accepted only when card registration is enabled.
            if (CanNotRegisterCard(c))
                throw new CashierException(Resources.Cashier_UnknownCard);

            // A card already stored (Id not 0) with an operatable owner cannot be added again;
            // pledge mode returns null.
            if (c.Id != 0 && c.Owner.IsOperatable)
            {
                if (zalog) return null;
                throw new CashierException(Resources.Cashier_DublClient);
            }
            // A stored card must belong to the cash desk's own account.
            if ((c.Id != 0) && (_cashDesk.SuperAccount.Id != c.Owner.Id))
                throw new CashierException(Resources.Cashier_another);
            PriceStack stack;
            PriceContext priceContext = pc;
            // A supplied price context for another good is rebuilt for this card's media type,
            // copying all other fields and FromShift.
            if (priceContext != null && !c.MediaType.Equals(priceContext.Good))
            {
                priceContext = _priceManager.InitPriceContext(
                    c.MediaType,
                    priceContext.Pay,
                    priceContext.Day,
                    priceContext.Count,
                    priceContext.From,
                    priceContext.To,
                    priceContext.Time,
                    priceContext.Client,
                    priceContext.UseTimeStops);
                priceContext.FromShift = pc.FromShift;
            }

            try
            {
                stack = priceContext == null
                            ? _priceManager.Calculate(c.MediaType)
                            : _priceManager.Calculate(priceContext);
            }
            catch (PriceManagerException e)
            {
                // Price errors are rethrown as cashier errors with an added media-type message,
                // keeping the original as inner exception.
                throw new CashierException(e.Message + Resources.Cashier_ErrorMediaType, e);
            }
            if (stack == null)
                throw new CashierException(Resources.Cashier_NoPrice);

            // A calculated price that is not allowed means no tariff applies to this media type.
            if (!stack.Allow)
                throw new CashierException(string.Format(Resources.Cashier_NoTariff1, c.MediaType.Name));

            var card = c;
            ClientCategory cc = null;
            // A client category is asked for only when a handler is set, categories are not
            // suppressed and the card is not a barcode; a null answer cancels the insert.
            if (ClientCategoryRequest != null && !withoutcategory && c.MediaType.CodeEmitType != CodeEmit.BarCode)
            {
                cc = ClientCategoryRequest();
                if (cc == null)
                    throw new CashierException(Resources.Cashier_Insert_Card_NoCategory);
            }

            // все предыдущие проверки не выполняются при сдаче жетонов. или добавлении как элемента активности
            if (zalog)
            {
                // In pledge mode with mixing disabled and an empty check, the reel is reset and
                // set again for barcode media before InitCard may turn the card into a strict
                // ticket.
                if (!_mixEnabled && _check.Count == 0)
                {
                    ResetReel();
                    if (c.MediaType.CodeEmitType == CodeEmit.BarCode)
                        SetReel();
                }
                card = InitCard(c);
            }

            DateTime now = Belvinix.Common.Misc.Extensions.System.DateTimeExtensions.Now;
            // The entry is priced in the cash desk currency for one unit at the current time, with
            // FixedAmount fixing it to the card price found above.
            var context = _priceManager.InitPriceContext(_cashDesk.Money.Currency, null, null, 1, now, now,
                                                          TimeCheck, null, false);
            context.FixedAmount = stack.Amount;

            //подготавливаются параметры для формирования карточки в чеке
            string comment2 = string.Empty;
            GoodsEntryEx.TypeGood typeGood;
            // Pledge mode yields Pledge or Price entries; otherwise CardPledge or CardSell, chosen
            // by the media type's sell action.
            if (zalog)
            {
                if (c.MediaType.SellAction == CardSellAction.Pledge)
                {
                    typeGood = GoodsEntryEx.TypeGood.Pledge;
                    comment2 = Resources.Cashier_Pledge;
                }
                else
                {
                    typeGood = GoodsEntryEx.TypeGood.Price;
                    comment2 = Resources.Cashier_PriceCard;
                }
            }
            else
            {
                typeGood = c.MediaType.SellAction == CardSellAction.Pledge ? GoodsEntryEx.TypeGood.CardPledge : GoodsEntryEx.TypeGood.CardSell;
                comment2 = Resources.Cashier_NewCard;
            }

            // вызывается окно ввода данных для авто-карточки и клиентской
            PersonalInfo pic = null;
            // The non-short-circuit & still needs both flags true; personal data is requested only
            // for non-barcode cards, and the handler may replace piClient.
            if (bindingPersInfo & onlyCard)
                if (card.MediaType.CodeEmitType != CodeEmit.BarCode)
                {
                    PersonalInfoEventArgs e = new PersonalInfoEventArgs { PersonalInfo = piClient };
                    OnRequestPersonalInfo(e);
                    pic = e.PersonalInfo;
                }

            var entry = AddCheckEntry(_cashdeskMoney, card, context, typeGood);
            entry.PersInfo = pic ?? piClient;
            entry.Text = comment2;
            entry.Comment = comment;
            entry.Category = cc;
            try
            {
                // Linked stock is added for the card as passed in. If that fails outside pledge
                // mode, the CardSell or CardPledge entry just added is removed and the error is
                // rethrown carrying only its message.
                AddLinkedStock(c);
            }
            catch (CashierException exc)
            {
                if (zalog == false)
                    RemovZalogInternal(c.Code, true);
                throw new CashierException(exc.Message);
            }
            return entry;
        }

        public bool CanNotRegisterCard(Card c)
        {
            // True only for an uncommitted, non-barcode card while card registration is disabled.
            return c.IsNotCommitted && !_registerCard && !(c.MediaType.CodeEmitType == CodeEmit.BarCode);
        }

        private Card InitCard(Card c)
        {
            // Non-barcode cards, a missing reel and committed cards of Passenger owners are
            // returned unchanged.
            if (c.MediaType.CodeEmitType != CodeEmit.BarCode || Reel == null || c.IsCommitted && c.Owner.Type == SuperAccountType.Passenger)
                return c;

            if (!Reel.IsDirty)
                UpdateReel();

            // With no tickets left on the reel the card cannot be issued.
            if (Reel.Left == 0)
                throw new CashierException(Resources.Cashier_PaperOut);

            // An existing strict ticket is reused, otherwise one is created from the card; it
            // takes the reel's set and current position, and GetNext then advances the reel.
            StrictTicket ticket = (c is StrictTicket) ? c as StrictTicket : StrictTicket.CreateInstance(c);
            ticket.TicketSet = Reel.Set;
            ticket.TicketNumber = Reel.Position;

            Reel.GetNext();

            return ticket;
        }

        private int CountGood(string card)
        {
            int index = 0;
            // Counts unlinked Resource or ResourceGroupContinuation entries with a good on this
            // card, plus, since && binds before ||, every entry whose FirstCard has this code.
            foreach (GoodsEntryEx item in _check)
                if (item.CardCode == card && item.Good != null
                    && (item.Typegood == GoodsEntryEx.TypeGood.Resource 
                        || item.Typegood == GoodsEntryEx.TypeGood.ResourceGroupContinuation) && ! item.Linked 
                    || item.FirstCard != null && item.FirstCard.Code == card)
                    index++;
            return index;
        }

        /// <summary>
        /// Returns the index of the first entry with this code and a matching type: CardSell or
        /// CardPledge when newcard, otherwise Pledge or Price; -1 when none.
        /// </summary>
        private int IndexZalog(string card, bool newcard)
        {
            int index = -1;
            foreach (GoodsEntryEx item in _check)
            {
                bool newyesorno = newcard ? (item.Typegood == GoodsEntryEx.TypeGood.CardSell || item.Typegood == GoodsEntryEx.TypeGood.CardPledge) : 
                                            (item.Typegood == GoodsEntryEx.TypeGood.Pledge || item.Typegood == GoodsEntryEx.TypeGood.Price);
                if (item.CardCode == card && newyesorno)
                {
                    index = _check.IndexOf(item);
                    break;
                }
            }
            return index;
        }

        public void Remove(GoodsEntryEx entry)
        {
            // Resources of the OwnerSeasonService stock type are unblocked for the organization
            // before the entry leaves the check.
            if (entry.Good.StockType == StockName.OwnerSeasonService)
                ResourceBookingHelper.UnblockResource((ResourceStockBase)entry.Good, _organization.Id);
            //если это резерв ресурса по абонементу или одиночному ресурсу требующему бронирования
            if (entry.ActivityBookingInfo != null)
                _bookingController.DeletePreDecidedBookingInfo(entry.ActivityBookingInfo);

            //убираем запись из чека
            _check.Remove(entry);
            // вызываем проверку скидочных ставок
            CheckRuleDiscount();
            // если ставка была переназначена
            if (AnotherPrice)
            {
                // убираем скидку
                ClearDiscount();
                // повторно рассчитываем
                RecalculateDiscount();
            }
        }

        public bool RemovZalog(string card)
        {
            // Removes only the Pledge or Price entry kind for the card.
            return RemovZalogInternal(card, false);
        }

        public bool RemovZalogInternal(string card, bool newcard)
        {
            int index = -1;
            // An empty code leaves index at -1, so nothing is removed.
            if (!string.IsNullOrEmpty(card))
                index = CountGood(card);
            // A pledge entry is removed only when no goods counted by CountGood still use the
            // card.
            if (index == 0)
            {
                // ищем первое вхождение залоговой операции с нужным кодом неизвестной карты
                index = IndexZalog(card, newcard);
                if (index >= 0)
                {
                    _check.RemoveAt(index);
                    // Entries linked to the card are dropped together with its pledge entry, then
                    // the reel and discounts are recomputed.
                    Check.RemoveAll(item => item.Linked && item.CardCode == card);
                    RecalculateReel();
                    //Вызываем проверку скидочных ставок
                    CheckRuleDiscount();
                    return true;
                }
            }
            return false;
        }

        public List<GoodsEntryEx> Linked(string card)
        {
            // Linked entries are matched with CardHelper.Same rather than by plain string
            // equality.
            return Check.Where(a => a.Linked && CardHelper.Same(card, a.CardCode)).ToList();
        }

        public GoodsEntry Zalog(string card)
        {
            var index = this.IndexZalog(card, false);
            // Returns the card's Pledge or Price entry, or null.
            return index >= 0 ? _check[index] : null;
        }

        public static decimal Vsego(Card card)
        {
            string sinf;
            // Closing is refused with the reason reported by CanClose appended to the message.
            if (!CanClose(card, out sinf, true))
                throw new CashierException(Resources.Cashier_NoClose + sinf);

            SuperAccount owner = card.Owner;
            StoredPledge pledge = StoredPledgeController.GetActive(owner);
            // An active stored pledge blocks closing; its cell number is shown with group
            // separators and no decimals.
            if (pledge != null)
                throw new CashierException(Resources.Cashier_NoClosePledge + pledge.CellNumber.ToString("n0"));
            // The amount due is the result of Nashete for the card plus the sum of all MoneyPledge
            // stocks on the owner's account.
            decimal ms = owner.AccountStocks.FindAll<MoneyPledge>().Sum(a => a.Amount);
            decimal zalog = Nashete(card);
            return zalog + ms;
        }
        public static bool CanClose(Card card)
        {
            string str;
            // Same check as the three-argument form with true passed, discarding the reason text.
            return CanClose(card, out str, true); 
        }
    }
}
