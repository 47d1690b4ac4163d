/*
 * Validates goods entries, adds them to the cashier's check, and then keeps check-level state in
 * step: rule-based discounts, optional insurance sales and personal-info requests.
 * AddCheckEntryInternal is the main path. It may raise TimingScheduleRequest to fix a time slot
 * and reprice the entry. It then runs the tariff, card, mixing and block checks, reuses a card
 * object already known for the same code, and adds the entry to _check. After that it calls
 * CheckRuleDiscount, SellInsurance and RequestPersonalInfoIfNeeded in that order. Rejections
 * surface as CashierException with a resource message, and the nested EventArgs classes carry data
 * to and from the handlers that answer these requests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using Belvinix.Common;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Access.Reports.Client;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Insurance;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.Pos;
using Belvinix.Core.Data.Model.SkiRules;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.CountGoods;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.SkiLease;
using NLog;
using forCashier = Belvinix.Core.Properties.Resources;


namespace Belvinix.Core.SkiKassir
{
    public partial class Cashier
    {
        public class GoodsEntryExEventArgs : EventArgs
        {
            public GoodsEntryEx GoodsEntryEx { get; set; }
        }

        public class PersonalInfoEventArgs : EventArgs
        {
            public PersonalInfo PersonalInfo { get; set; }
            public Card Card { get; set; }
        }

        public class NamedEntityChooserExEventArgs : EventArgs
        {
            public List<Insurance> ListInsurance { get; set; }
            public Insurance ResInsurance { get; set; }
        }

        public class DisplayInfoChangedEventArgs : EventArgs
        {
            public string String1 { get; set; }
            public string String2 { get; set; }
        }

        /// <summary>
        /// Выбор цены на время
        /// </summary>
        public class TimingScheduleRequestEventArgs : EventArgs
        {
            public bool Error;
            public string ErrorDescription;
            public AccountStock Good;
            public TimePattern Pattern;
            public List<TimingSchedule> Schedules;

            
        }

        /// <summary>
        /// One static PriceManager is shared by every Cashier instance; here it builds the price
        /// context and price stack for an automatically added insurance.
        /// </summary>
        protected static PriceManager _priceManager = PriceManager.Instance;

        /// <summary>
        /// All rejecting checks run before _check.Add, so a thrown CashierException leaves the
        /// check itself unchanged, although schedule and price changes already made on the entry
        /// remain.
        /// </summary>
        private GoodsEntryEx AddCheckEntryInternal(GoodsEntryEx entry)
        {
            // SchedulesNeeded requires the good to implement ITimePattern; otherwise the cast
            // throws InvalidCastException.
            if (entry.SchedulesNeeded)
            {
                TimePattern pattern = ((ITimePattern)entry.Good).TimePattern;

                // A missing subscriber is an error rather than a reason to skip scheduling.
                if (TimingScheduleRequest == null)
                {
                    throw new CashierException("TimingScheduleRequest event should be handled");
                }

                var args = new TimingScheduleRequestEventArgs
                               {
                                   Pattern = pattern,
                                   Good = entry.Good
                               };
                TimingScheduleRequest(this, args);

                // The handler must return at least one schedule and no error flag; its
                // ErrorDescription is shown when set, otherwise the default resource text is used.
                if (args.Schedules == null || args.Schedules.Count == 0 || args.Error)
                {
                    throw new CashierException(String.IsNullOrEmpty(args.ErrorDescription) ? forCashier.Cashier_AddCheckEntryInternal_ScheduleNotSet : args.ErrorDescription);
                }


                entry.Schedules = args.Schedules;
                // Keeps the date and moves the price time to the first schedule's start, read as
                // minutes from midnight: Start 600 gives 10:00, and CalculatePrice then reprices
                // for that slot.
                entry.PriceContext.Time = (entry.PriceContext.Time.Date)
                                                  .AddMinutes(args.Schedules[0].Interval.Start);

                entry.CalculatePrice();
            }


			// Money entries skip the tariff checks; this null test must come first because the
			// next check dereferences PriceBase.
			if (entry.Good != null && !(entry.Good is Money) && entry.PriceBase == null)
			{
                throw new CashierException(forCashier.Cashier_NoTariff);
            }

            if (entry.Good != null && !(entry.Good is Money) && !entry.PriceBase.Allow)
            {
				throw new CashierException(forCashier.Cashier_NoSell);
            }


			// Only CountGood items can be sold without a card; the message is built around the
			// good's name.
			if (entry.Good != null && !(entry.Good is CountGood) && entry.Card == null)
				throw new CashierException(forCashier.Cashier_Sell + entry.Good.Name + forCashier.Cashier_NoCard);


            // With mixing disabled, a non-empty check accepts only entries whose GenCode status
            // (card code present and emitted as GenCode) matches With_GenCode(); a non-empty
            // CardCode assumes Card is set.
            if (!_mixEnabled && _check.Count != 0)
            {
                bool flagMixCard = With_GenCode();
                bool flagEntryMixCard = !String.IsNullOrEmpty(entry.CardCode)
                                        && entry.Card.MediaType.CodeEmitType == CodeEmit.GenCode;
                if (flagMixCard != flagEntryMixCard)
                {
                    throw new CashierException(forCashier.Cashier_ErrorCard);
                }
            }
            // A card is rejected only when its owner is both operatable and blocked, and the block
            // reason is appended to the message.
            if (entry.Card != null && entry.Card.Owner.IsOperatable && entry.Card.Owner.IsBlocked)
            {
                throw new CashierException(forCashier.Cashier_CardBlock + entry.Card.Owner.BlockReason);
            }

            if (entry.Card != null)
            {
                // When GetSameCard finds a card for this code, the entry uses that object;
                // otherwise it keeps its own.
                entry.Card = GetSameCard(entry.Card.Code) ?? entry.Card;
            }

            if (entry.Good != null && !(entry.Good is Money))
                ShetDiscount(entry);

			_check.Add(entry);

            if (!_estTimeCheck)
                TimeCheck = DateTimeExtensions.Now;

            // The previous RuleDiscount is saved so that _afterAdd receives true only when a rule
            // discount has just appeared (it was null before and is non-null now).
            Discount discount = RuleDiscount;
            CheckRuleDiscount();
            if (AnotherPrice)
            {
                ClearDiscount();
                RecalculateDiscount();
            }
            if (_afterAdd != null)
            {
                _afterAdd(RuleDiscount != null && discount == null);
            }

            if (SellIncurance)
                SellInsurance(entry);

			RequestPersonalInfoIfNeeded(entry);

            return entry;
        }

        /// <summary>
        /// Asks for personal info only for insurance goods sold on a card, and only when no info is
        /// already known: not on the entry, not committed on the client, and not on another check
        /// entry for the same client. The client falls back to the card owner when that owner is a
        /// client.
        /// </summary>
        private void RequestPersonalInfoIfNeeded(GoodsEntryEx entry)
        {
            if (entry.PersInfo != null || entry.Card == null)
                return;

            SuperAccount client = entry.Client;
            if (client == null && entry.Card != null && entry.Card.Owner.IsClient)
                client = entry.Card.Owner;

            if (client != null && client.PersonalInfo != null && client.PersonalInfo.IsCommitted)
                return;

            if (client != null &&
                Enumerable.Any(_check, a => a.Client != null && a.Client.Id == client.Id && a.PersInfo != null))
                return;

            if (entry.Good.StockCategory is InsuranceCategory)
            {
                var args = new PersonalInfoEventArgs();
                args.Card = entry.Card;
                OnRequestPersonalInfo(args);
                entry.PersInfo = args.PersonalInfo;
            }
        }

        /// <summary>
        /// Chooses the check-rule discount that the current goods satisfy best. An empty check
        /// clears it, and a DiscountCard suppresses rule discounts entirely.
        /// </summary>
        private void CheckRuleDiscount()
        {
            if (Check.Count == 0)
            {
                RuleDiscount = null;
                Rule = null;
                return;
            }

            if (DiscountCard != null)
                return;

            // Candidates are the cash desk's discounts whose type has a committed CheckRuleStorage
            // and a CheckRule, ordered by RuleComparer.
            List<Discount> ld = _cashDesk.AccountStocks.FindAll<Discount>();
            List<DiscountRuleChoice<DiscountType, RuleBase, Discount>> cecrList =
                ld.Where(a => a.DiscountType.CheckRuleStorage.IsCommitted && a.DiscountType.CheckRule != null).
                    Select(a => new DiscountRuleChoice<DiscountType, RuleBase, Discount>(a.DiscountType, a.DiscountType.CheckRule, a))
                    .OrderBy(a => a.Rule, new RuleComparer())
                    .ToList();

            if (cecrList.Count == 0)
                return;



            List<IProduct> items = _check.Where(a => a.Good != null).Select(a => a.Good).Cast<IProduct>().ToList();

            int maxcnt = 0;
            DiscountRuleChoice<DiscountType, RuleBase, Discount> discountmax = null;
            // The strict comparison keeps the earliest rule on ties, and a rule matching zero
            // items never wins; for example, rules matching 2 and 3 items select the second.
            foreach (DiscountRuleChoice<DiscountType, RuleBase, Discount> item in cecrList)
            {
                bool[] iss = item.Rule.IsSaticfed(items);
                if (iss != null)
                {
                    int cnt = iss.Count(a => a);
                    if (cnt > maxcnt)
                    {
                        maxcnt = cnt;
                        discountmax = item;
                    }
                }
            }

            if (discountmax != null)
            {
                // If the winner is unchanged, the method returns early and skips the
                // recalculation.
                if (discountmax.Discount.Equals(RuleDiscount))
                    return;

                RuleDiscount = discountmax.Discount;
                Rule = discountmax.DiscountType.CheckRuleStorage;
            }
            else
            {
                RuleDiscount = null;
                Rule = null;
            }
            RecalculateDiscount();
        }

        /// <summary>
        /// Insurance is offered only for cashier sales of card-coded entries, never for service
        /// types such as change, cash-in or collection.
        /// </summary>
        private void SellInsurance(GoodsEntryEx entrypos)
        {
            if (!KassirSell) return;
            if (String.IsNullOrEmpty(entrypos.CardCode)) return;
            if (entrypos.Typegood == GoodsEntryEx.TypeGood.Penny ||
                entrypos.Typegood == GoodsEntryEx.TypeGood.Change ||
                entrypos.Typegood == GoodsEntryEx.TypeGood.TaxReturn ||
                 entrypos.Typegood == GoodsEntryEx.TypeGood.Cause ||
                entrypos.Typegood == GoodsEntryEx.TypeGood.CashIn ||
                 entrypos.Typegood == GoodsEntryEx.TypeGood.Collection)
                return;
            RequestInsurance(entrypos);
        }

        private void RequestInsurance(GoodsEntryEx goodsEntryEx)
        {
			Card card = goodsEntryEx.Card;

            List<Insurance> insurance =
                _cashDesk.AccountStocks.FindAll<Insurance>().Where(a => a.IsActive).ToList();

            if (insurance.Count == 0)
                return;

            if (card == null)
            {
                return;
            }

            // At most one insurance is added per card code in a check.
            if (Check.Exists(check => check.Good != null && check.Good.StockType == StockName.Insurance && check.CardCode == card.Code))
            {
                return;
            }

            // An uncommitted (new) card is always offered insurance and a committed discount card
            // never is; for any other card, CheckInsurance decides and supplies the start date.
            bool not_add = card.IsNotCommitted;

            if (card.IsCommitted && card.IsDiscount)
            {
                return;
            }

            DateTime dt = DateTime.Now;
            if (!not_add)
            {
                not_add = CheckInsurance(card.Owner, out dt);

                if (!not_add)
                    return;
            }


            // The cashier must confirm through OnRequest; with one active insurance it is taken
            // directly, otherwise the handler chooses, and a null choice cancels.
            PosPrinter.RequestEventArgs args = new PosPrinter.RequestEventArgs();
            OnRequest(args);
            if (!args.Result)
            {
                return;
            }

            Insurance insur;
            if (insurance.Count == 1)
                insur = insurance.First();
            else
            {
                var ch = new NamedEntityChooserExEventArgs {ListInsurance = insurance};
                OnRequestInsurance(ch);

                insur = ch.ResInsurance;
            }
            if (insur == null)
                return;

            GoodsEntryEx gee = null;

            // Prices one unit of the insurance for the card owner at the check time.
            PriceContext priceContext = _priceManager.InitPriceContext(insur.StockCategory, null, null,
                                                            1M, TimeCheck, TimeCheck, TimeCheck, card.Owner);
          
            PriceStack ps2 = _priceManager.Calculate(priceContext);


            gee = AddTovar(insur, card, 1M,
                           ps2, priceContext, GoodsEntryEx.TypeGood.Insurance,
                                "", true, null, null, false, true);
            // The insurance starts at dt, which is the end of the current cover or now.
            gee.From = dt;
        }

        /// <summary>
        /// Returns true when a new insurance should be offered, and sets dt to the start date for
        /// it. Non-clients, and clients without active insurances (filtered by category when one is
        /// given), get true and the current time.
        /// </summary>
        public bool CheckInsurance(SuperAccount sa, out DateTime dt,Category category=null)
        {
            DateTime dt2 = DateTimeExtensions.Now;
            dt = dt2;
            if (!sa.IsClient)
                return true;

            List<Insurance> insurances =
                            sa.AccountStocks.FindAll<Insurance>().Where(a => a.IsActive).ToList();
            if (category!=null)
                insurances = insurances.Where(a => a.StockCategory.Id == category.Id).ToList();

            if (insurances.Count == 0)
                return true;

            Insurance lastInsurance = null;
            // Only insurances ending after 2000-01-01 count; if none qualify, lastInsurance stays
            // null and the method returns true.
            DateTime dtmax = new DateTime(2000, 1, 1);
            foreach (Insurance insurance in insurances)
            {
                if (insurance.End > dtmax)
                {
                    lastInsurance = insurance;
                    dtmax = insurance.End;
                }
            }

            if (lastInsurance == null)
                return true;

            // The latest insurance's category must be an InsuranceCategory. It returns false while
            // End minus AlarmTime is still ahead: End in 10 days with AlarmTime 3 days gives
            // false, End in 2 days gives true with dt = End.
            var inscat = lastInsurance.StockCategory as InsuranceCategory;
            DateTime dt3 = lastInsurance.End.Subtract(inscat.AlarmTime);
            dt = lastInsurance.End;
            if (dt < dt2)
                dt = dt2;
            if (dt3 > dt2)
                return false;
            return true;
        }

        /// <summary>
        /// Returns true if any check entry's booking collection holds a booking with the same Id.
        /// </summary>
        public bool HasBooking(ActivityBookingInfo abi)
        {
            return
                _check.Where(a => a.ActivityBookingInfo != null).SelectMany(a => a.ActivityBookingInfo).
                    Any(a => a.Id == abi.Id);
        }

        /// <summary>
        /// Делегат на печать чека
        /// </summary>
        /// <param name="ri">Информация о возвращаемом товаре</param>
        /// <param name="newCode">Новый код карты</param>
        public delegate void DoReprint(ReturnInfo ri, string newCode);

        public delegate ClientCategory InputClientCategory();
    }
}
