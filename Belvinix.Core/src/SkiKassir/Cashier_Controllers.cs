/*
 * Runs a cashier session over one cash desk. It holds a list of goods entries (Check), the active
 * discount, an optional strict-ticket reel, and the organization and money stock read at
 * construction. Sell and Debt pass through SellPrepareInternal and SellInternal, which fill a
 * TransactionStack. Transact then writes that stack inside one database transaction. SellPrepare
 * and DebtPrepare return the stack unwritten, so the caller must call Transact afterwards. If
 * preparation fails, RefreshCheck reloads clients, cards and tickets so the entries stop holding
 * objects changed by the failed attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using Belvinix.Common;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Composite.Cashdesk;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.ItfClasses.Base;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Pos;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.SkiRules;
using Belvinix.Core.Data.Model.StrictTickets;
using Belvinix.Core.Properties;

namespace Belvinix.Core.SkiKassir
{
    public partial class Cashier
    {
        public InputClientCategory ClientCategoryRequest;
        public bool SellIncurance;
        /// <summary>
        /// Callback taken from the full constructor; the short constructor passes null here.
        /// </summary>
        private readonly Action<bool> _afterAdd;
        private readonly CashDesk _cashDesk;
        /// <summary>
        /// Optional second cash desk; HotKeys falls back to _cashDesk when this is null.
        /// </summary>
        private readonly CashDesk _hotKeys;
        private readonly bool _mixEnabled;
        /// <summary>
        /// Reel given at construction, kept so SetReel can restore Reel after ResetReel has set it
        /// to null.
        /// </summary>
        private readonly StrictTicketReel _originalReel;
        /// <summary>
        /// True only when the constructor's registerCard argument equals 1. In SellInternal it
        /// makes uncommitted cards register even when their media type does not generate codes.
        /// </summary>
        private readonly bool _registerCard;
        public bool AnotherPrice;
        /// <summary>
        /// First Money stock among the cash desk's account stocks, found by Load. Load throws when
        /// there is none, so this is non-null after construction.
        /// </summary>
        private Money _cashdeskMoney;
        private Card _discountCard;
        /// <summary>
        /// Becomes true once TimeCheck is assigned. Until then TimeCheck returns the current time
        /// on every read.
        /// </summary>
        private bool _estTimeCheck;
        private SuperAccount _organization;
        private Check _printCheck;
        private Check _printCheck2;
        private DateTime _timeCheck;
        /// <summary>
        /// Stays null until LoadTreeList runs.
        /// </summary>
        private List<LookupInterface> _treelist;

        public event EventHandler<DisplayInfoChangedEventArgs> DisplayInfoChanged;
        public event EventHandler<TimingScheduleRequestEventArgs> TimingScheduleRequest;
        public event EventHandler<PosPrinter.RequestEventArgs> Request;

        private void OnRequest(PosPrinter.RequestEventArgs e)
        {
            // The event is raised only when a handler is attached, which avoids invoking a null
            // delegate when nobody has subscribed.
            if (Request != null)
            {
                Request(this, e);
            }
        }

        private void OnRequestInsurance(NamedEntityChooserExEventArgs e)
        {
            if (RequestInsuranceEventHandler != null)
            {
                RequestInsuranceEventHandler(this, e);
            }
        }

        private void OnRequestPersonalInfo(PersonalInfoEventArgs e)
        {
            if (RequestPersonalInfo != null)
            {
                RequestPersonalInfo(this, e);
            }
        }

        public event EventHandler<PersonalInfoEventArgs> RequestPersonalInfo;
        public event EventHandler<NamedEntityChooserExEventArgs> RequestInsuranceEventHandler;

        /// <summary>
        /// Delegates with mixEnabled true, no afterAdd callback and a do-nothing
        /// TimingScheduleRequest handler, so that event always has a subscriber.
        /// </summary>
        public Cashier(CashDesk cashDesk, CashDesk hotKeys, StrictTicketReel reel, int registerCard, Geography geography)
            : this(true, cashDesk, hotKeys, reel, registerCard, geography, null, (s, e) => { })
        {
        }

        public bool KassirSell = true;
        private readonly BookingTransferController _bookingController = new BookingTransferController();
        private readonly List<GoodsEntryEx> _check = new List<GoodsEntryEx>();
        private List<TimePattern> _listPattern = new List<TimePattern>();

        public Cashier(bool mixEnabled, CashDesk cashDesk, CashDesk hotKeys, StrictTicketReel reel, int registerCard, Geography geography, Action<bool> afterAdd, EventHandler<TimingScheduleRequestEventArgs> eventHandler)
        {
            Reel = reel;
            _originalReel = reel;
            // Any value other than 1 disables forced registration; for example, 0 or 2 both give
            // false.
            _registerCard = registerCard == 1;
            _cashDesk = cashDesk;
            _hotKeys = hotKeys;
            Geography = geography;
            // Load reads _cashDesk, so it must come after _cashDesk is assigned. It throws a
            // CashierException when the cash desk is null or has no Money stock, and the object is
            // then never constructed.
            Load();
            _afterAdd = afterAdd;
            _mixEnabled = mixEnabled;
            // This assigns the handler rather than adding it, replacing any subscriber attached
            // before this point.
            TimingScheduleRequest = eventHandler;
        }

        public List<TimePattern> ListPattern
        {
            get { return _listPattern; }
        }

        public List<LookupInterface> TreeListGoods
        {
            get { return _treelist; }
        }

        public SuperAccount Organization
        {
            get { return _organization; }
        }

        public Check PrintCheck
        {
            get { return _printCheck; }
        }

        public Check PrintCheck2
        {
            get { return _printCheck2; }
        }

        public CashDesk CashDesk
        {
            get { return _cashDesk; }
        }

        public Geography Geography { get; private set; }

        public StrictTicketReel Reel { get; private set; }

        /// <summary>
        /// Used as the operation time for deposit top-ups and account closing in SellInternal.
        /// Reads stay live until a value is set, and from then on they return the fixed value.
        /// </summary>
        public DateTime TimeCheck
        {
            get
            {
                if (!_estTimeCheck)
                {
                    return DateTimeExtensions.Now;
                }
                return _timeCheck;
            }
            set
            {
                _timeCheck = value;
                _estTimeCheck = true;
            }
        }

        public CashDesk HotKeys
        {
            get { return _hotKeys ?? CashDesk; }
        }

        public Card DiscountCard
        {
            get { return _discountCard; }
            // A non-null card that fails IsDiscountValid throws, and the previous card stays in
            // place. Setting null runs CheckRuleDiscount. In both accepted cases every entry's
            // discount is then recalculated from ActiveDiscount.
            set
            {
                if (value != null && !IsDiscountValid(value))
                {
                    throw new CashierException(Resources.Cashier_NoDiscountCard);
                }
                _discountCard = value;
                if (_discountCard == null)
                {
                    CheckRuleDiscount();
                }
                RecalculateDiscount();
            }
        }

        public Discount RuleDiscount { get; set; }

        public SkiRuleDataObject Rule { get; private set; }

        /// <summary>
        /// The client discount wins: with both set, ClientDiscount is returned. With neither set,
        /// the result is null.
        /// </summary>
        public Discount ActiveDiscount
        {
            get
            {
                if (RuleDiscount == null && ClientDiscount == null)
                {
                    return null;
                }
                if (ClientDiscount != null)
                {
                    return ClientDiscount;
                }
                return RuleDiscount;
            }
        }

        public bool HasTicketsInReel
        {
            // True when no reel is in use (Reel is null, for example after ResetReel) or when the
            // reel still has tickets left.
            get { return Reel == null || Reel.Left > 0; }
        }

        public AccountStockContainer Goods
        {
            get { return _cashDesk.AccountStocks; }
        }

        public AccountStock AccountStockMoney
        {
            get { return _cashdeskMoney; }
        }

        public List<GoodsEntryEx> Check
        {
            get { return _check; }
        }

        /// <summary>
        /// Takes the first Discount found on the card owner, so DiscountCard.Owner must be non-null
        /// whenever a card is set.
        /// </summary>
        public Discount ClientDiscount
        {
            get
            {
                if (DiscountCard == null)
                {
                    return null;
                }
                return DiscountCard.Owner.FindFirst<Discount>();
            }
        }

        /// <summary>
        /// Sets the field directly, skipping the validation, CheckRuleDiscount and recalculation
        /// that the DiscountCard setter performs; entry discounts keep their current values.
        /// </summary>
        public void SetDiscountCard(Card discountCard)
        {
            _discountCard = discountCard;
        }

        /// <summary>
        /// Entry discounts are recalculated inside the DiscountCard setter while RuleDiscount and
        /// Rule still hold their old values; this method does not recalculate again after clearing
        /// them.
        /// </summary>
        public void ClearDiscount()
        {
            DiscountCard = null;
            RuleDiscount = null;
            Rule = null;
        }

        private void ResetDiscount()
        {
            Check.ForEach(i => i.Discount = 0);
        }

        /// <summary>
        /// With no active discount every entry's Discount becomes 0; otherwise ShetDiscount is
        /// applied to each entry in check order.
        /// </summary>
        private void RecalculateDiscount()
        {
            if (ActiveDiscount == null)
            {
                ResetDiscount();
                return;
            }
            Check.ForEach(ShetDiscount);
        }

        public void SetReel()
        {
            Reel = _originalReel;
        }

        public void ResetReel()
        {
            Reel = null;
        }

        public void Show(string s1, string s2)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // instance, even if a handler is removed in between.
            var handler = DisplayInfoChanged;
            if (handler != null)
            {
                handler(this, new DisplayInfoChangedEventArgs { String1 = s1, String2 = s2 });
            }
        }

        public void Show(string s1)
        {
            // The second display line is shown empty.
            Show(s1, string.Empty);
        }

        public void LoadTreeList()
        {
            _treelist = LookupInterfaceManager.Instance.GetCashDeskTree(_cashDesk);
        }

        /// <summary>
        /// True when any card-sale or pledge entry (IsNotCardSellOrPledge false) has a card whose
        /// media type emits generated codes. Such entries are expected to carry a Card with a
        /// MediaType.
        /// </summary>
        public bool Est_Gen_Card()
        {
            foreach (var entry in Check)
            {
                if (!entry.IsNotCardSellOrPledge() && entry.Card.MediaType.CodeEmitType == CodeEmit.Generated)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The database connection is opened before the cash desk null check, so that check still
        /// runs inside the using block. The time patterns loaded here replace the empty initial
        /// list.
        /// </summary>
        private void Load()
        {
            using (var db = new DbManager())
            {
                if (_cashDesk == null)
                {
                    throw new CashierException(Resources.Cashier_ErrorCashDesk);
                }
                _organization = _cashDesk.SuperAccount;
                _cashdeskMoney = Goods.FindFirst<Money>();
                if (_cashdeskMoney == null)
                {
                    throw new CashierException(Resources.Cashier_ErrorAccountstosk);
                }
                _listPattern = DataAccessor<TimePattern, TimePatternAccessor>.CreateInstance().SelectAll(db);
            }
        }

        /// <summary>
        /// Returns the Card instance held by the first entry with this code, or null when no entry
        /// matches. RefreshCheck uses this so that entries sharing a code end up sharing one Card
        /// object.
        /// </summary>
        public Card GetSameCard(string code)
        {
            foreach (var entry in Check)
            {
                if (entry.Card != null && entry.Card.Code == code)
                {
                    return entry.Card;
                }
            }
            return null;
        }

        public bool With_GenCode()
        {
            // Unlike Est_Gen_Card, this selects entries by a non-empty CardCode rather than by
            // entry type; a non-empty CardCode must come with a non-null Card.
            return _check.Exists(a => !string.IsNullOrEmpty(a.CardCode) && a.Card.MediaType.CodeEmitType == CodeEmit.Generated);
        }

        public TransactionStack Sell(SuperAccount payer, List<SuperAccountSumm> additionalPayers, decimal summaNal, decimal summaBn)
        {
            // Preparation and writing are separate steps; the stack is written immediately with
            // entry checks and the reel included, and doError is false.
            var ts = SellPrepare(payer, additionalPayers, summaNal, summaBn);
            Transact(ts, false, true);
            return ts;
        }

        public TransactionStack SellPrepare(SuperAccount payer, List<SuperAccountSumm> additionalPayers, decimal summaNal, decimal summaBn)
        {
            return SellPrepareInternal(payer, additionalPayers, summaNal, summaBn, false);
        }

        public TransactionStack Debt(SuperAccount payer = null, List<SuperAccountSumm> additionalPayers = null)
        {
            // A debt sale takes no cash or non-cash amounts, so both sums are passed to the shared
            // preparation as zero.
            var ts = DebtPrepare(payer, additionalPayers);
            Transact(ts, false, true);
            return ts;
        }

        public TransactionStack DebtPrepare(SuperAccount payer, List<SuperAccountSumm> additionalPayers)
        {
            return SellPrepareInternal(payer, additionalPayers, 0, 0, true);
        }

        /// <summary>
        /// Shared by sale and debt paths. The stack's CurrentPlace is the cashier's Geography. On
        /// any exception RefreshCheck reloads the entries before the exception is rethrown
        /// unchanged.
        /// </summary>
        public TransactionStack SellPrepareInternal(SuperAccount payer, List<SuperAccountSumm> additionalPayers, decimal summaNal, decimal summaBn, bool deptSell)
        {
            try
            {
                // A debt sale may not also take money: deptSell with summaNal 100 and summaBn 0
                // gives 100 > 0 and throws.
                if (deptSell && summaNal + summaBn > 0)
                {
                    throw new CashierException(Resources.Cashier_SellPrepareInternal_TryingToCliseDeptWithDepositIncome);
                }
                if (deptSell)
                {
                    // Without a payer, every entry must have a card. The message lists the Text of
                    // each entry that lacks one, one per line, after the header line.
                    if (payer == null)
                    {
                        var withoutCard = Check.Where(a => a.Card == null).ToList();
                        if (withoutCard.Count > 0)
                        {
                            var message = new StringBuilder();
                            message.AppendLine(Resources.Cashier_SellPrepare_NoCardForDebtSell);
                            foreach (var entry in withoutCard)
                            {
                                message.AppendLine(entry.Text);
                            }
                            throw new CashierException(message.ToString());
                        }
                    }
                    // The Debt flag makes SellInternal skip SellMoney for each entry and instead
                    // ensure that the client has a Money stock.
                    Check.ForEach(a => a.Debt = true);
                }
                var ts = new TransactionStack();
                ts.CurrentPlace = Geography;
                SellInternal(payer, additionalPayers, summaNal, summaBn, deptSell, ts);
                return ts;
            }
            catch
            {
                RefreshCheck();
                throw;
            }
        }

        /// <summary>
        /// All steps share one DbManager transaction. With withCheck, each entry's OnBeforePrinted
        /// and AcceptReel run before the stack is provided, so a failure in any of them rolls back
        /// everything; the exception is rethrown after rollback.
        /// </summary>
        public void Transact(TransactionStack ts, bool doError = false, bool withCheck = true)
        {
            using (var db = new DbManager())
            {
                try
                {
                    db.BeginTransaction();
                    if (withCheck)
                    {
                        Check.ForEach(a => a.OnBeforePrinted(db));
                        AcceptReel(db);
                    }
                    TransactionController.ProvideTransaction(db, ts, doError);
                    db.CommitTransaction();
                }
                catch
                {
                    db.RollbackTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Reloads each entry's client, CLIENT, card and card-typed Good from the database. The
        /// card is reloaded through the strict-ticket accessor or the card accessor depending on
        /// its StockType.
        /// </summary>
        public void RefreshCheck()
        {
            using (var db = new DbManager())
            {
                var superAccountAccessor = DataAccessor<SuperAccount, SuperAccountAccessor>.CreateInstance(db);
                var cardAccessor = DataAccessor<Card, CardAccessor>.CreateInstance(db);
                var ticketAccessor = DataAccessor<StrictTicket, StrictTicketAccessor>.CreateInstance(db);
                foreach (var entry in Check)
                {
                    // UpdateReel is called once per entry inside the loop, so with an empty Check
                    // it never runs; RecalculateReel runs once afterwards in every case.
                    UpdateReel(db);
                    if (entry.Client != null)
                    {
                        entry.SetSuperAccount(superAccountAccessor.SelectByKey(db, entry.Client.Id));
                    }
                    if (entry.CLIENT != null)
                    {
                        entry.CLIENT = superAccountAccessor.SelectByKey(db, entry.CLIENT.Id);
                    }
                    if (entry.Card != null)
                    {
                        Card card = entry.Card.StockType == StockName.StrictTicket
                            ? ticketAccessor.SelectByCode(db, entry.Card.Code)
                            : cardAccessor.SelectByCode(db, entry.Card.Code);
                        // If the lookup finds nothing, the old card object is kept.
                        entry.Card = card ?? entry.Card;
                        var goodCard = entry.Good as Card;
                        if (goodCard != null)
                        {
                            // When Good is the same card as Card, both fields share the freshly
                            // loaded instance instead of loading it twice.
                            if (goodCard.Equals(entry.Card))
                            {
                                entry.Good = entry.Card;
                            }
                            else
                            {
                                entry.Good = goodCard.StockType == StockName.StrictTicket
                                    ? ticketAccessor.SelectByCode(db, goodCard.Code)
                                    : cardAccessor.SelectByCode(db, goodCard.Code);
                            }
                        }
                        // A null card fails the is test, so this only touches tickets that were
                        // found. A ticket owned by an organization has its set cleared and its
                        // number zeroed, and is then saved.
                        if (card is StrictTicket && card.Owner.Type == SuperAccountType.Organization)
                        {
                            var ticket = card as StrictTicket;
                            ticket.TicketSet = string.Empty;
                            ticket.TicketNumber = 0;
                            ticketAccessor.Update(db, ticket);
                        }
                    }
                }
                RecalculateReel();
            }
            // Each entry's card is replaced by the instance held by the first entry with the same
            // code. Its own code always matches, so the result is non-null.
            foreach (var entry in Check)
            {
                if (entry.Card != null)
                {
                    entry.Card = GetSameCard(entry.Card.Code);
                }
            }
        }

        /// <summary>
        /// Entries with a card but no client take the card owner as client. Card-sale and pledge
        /// types are excluded because they get their client in the last branch of SellInternal.
        /// </summary>
        private void ProcessClientsForCheck()
        {
            foreach (var entry in Check)
            {
                if (entry.Client == null && entry.Card != null
                    && entry.Typegood != GoodsEntryEx.TypeGood.PledgeExisting
                    && entry.Typegood != GoodsEntryEx.TypeGood.CardSellExisting
                    && entry.Typegood != GoodsEntryEx.TypeGood.CardSell
                    && entry.Typegood != GoodsEntryEx.TypeGood.Pledge)
                {
                    entry.SetSuperAccount(entry.Card.Owner);
                }
            }
        }

        /// <summary>
        /// After validation, the full cash plus non-cash sum is recorded once for the payer, unless
        /// this is a debt sale. Additional payers are then credited, and each entry is handled by
        /// one of three branches: goods-like types, CloseAccount, or card sale and pledge.
        /// </summary>
        private void SellInternal(SuperAccount payer, List<SuperAccountSumm> additionalPayers, decimal summaNal, decimal summaBn, bool deptSell, TransactionStack ts)
        {
            ValidateCheck();
            ProcessClientsForCheck();
            if (summaNal + summaBn > 0 && payer != null && !deptSell)
            {
                SellMoney(payer, summaBn + summaNal, ts);
            }
            if (additionalPayers != null)
            {
                foreach (var additionalPayer in additionalPayers)
                {
                    // Each additional payer's Summa goes to the money and bonus stocks found on
                    // its SA, with payer as the source and TimeCheck as the operation time.
                    AddToDepositFromClient.Add(ts, _cashDesk, SkiObjectsHelper.FindMoney(additionalPayer.SA), payer, additionalPayer.Summa, TimeCheck,
                        SkiObjectsHelper.FindBonus(additionalPayer.SA), 0, null, CheckRightParam.None);
                }
            }
            foreach (var ge in Check)
            {
                if (ge.Typegood == GoodsEntryEx.TypeGood.Good
                    || ge.Typegood == GoodsEntryEx.TypeGood.Booking
                    || ge.Typegood == GoodsEntryEx.TypeGood.Card
                    || ge.Typegood == GoodsEntryEx.TypeGood.ActivityAddto
                    || ge.Typegood == GoodsEntryEx.TypeGood.Service
                    || ge.Typegood == GoodsEntryEx.TypeGood.Abonement
                    || IsZone(ge.Typegood))
                {
                    // For goods-like entries, an operatable card owner overrides any client set
                    // earlier.
                    if (!string.IsNullOrEmpty(ge.CardCode))
                    {
                        var card = ge.Card;
                        if (card != null && card.Owner.IsOperatable)
                        {
                            ge.SetSuperAccount(card.Owner);
                        }
                    }
                    // Stock types not listed here fall through and add nothing to the stack.
                    switch (ge.Good.StockType)
                    {
                        case StockName.Money:
                            SellMoney(ge, payer, ts);
                            ProcessZoneInOut(ge, ts);
                            break;
                        case StockName.Abonement:
                        case StockName.AbonementTypeStock:
                            SellAbonement(ge, payer, ts);
                            break;
                        // After BuildSell, personal info is linked to the card owner and inserted
                        // only when it is still uncommitted; ge.Card must be non-null when
                        // PersInfo is present.
                        case StockName.Build:
                            BuildSell(ge, payer, ts);
                            var personalInfo = ge.PersInfo;
                            if (personalInfo == null)
                            {
                                break;
                            }
                            var owner = ge.Card.Owner;
                            if (!personalInfo.IsNotCommitted)
                            {
                                break;
                            }
                            var personalInfoAccessor = StockDataAccess<PersonalInfo, PersonalInfoAccessor>.CreateInstance();
                            personalInfo.SuperAccountId = owner.Id;
                            personalInfoAccessor.Insert(personalInfo);
                            break;
                        case StockName.CountTicket:
                        case StockName.CountTicketTypeStock:
                            SellCountTicket(ge, payer, ts);
                            break;
                        case StockName.CountGoods:
                            SellCountGoods(ge, payer, ts);
                            break;
                        case StockName.Resource:
                        case StockName.ResourceCard:
                        case StockName.ResourceCount:
                            SellResource(ge, payer, ts);
                            break;
                        case StockName.Activity:
                        case StockName.ActivityGroup:
                            SellActivity(ge, payer, ts);
                            break;
                    }
                    continue;
                }

                // Closing an account needs a card; without one the error message ends with the
                // entry's CardCode. The entry's payment is recorded before the client's money is
                // settled against the cash desk money.
                if (ge.Typegood == GoodsEntryEx.TypeGood.CloseAccount)
                {
                    var card = ge.Card;
                    if (card != null)
                    {
                        ge.SetSuperAccount(card.Owner);
                    }
                    else
                    {
                        throw new CashierException(Resources.Cashier_NoClient + ge.CardCode);
                    }
                    SellMoney(ge, payer, ts);
                    var accountClient = ge.Client;
                    CloseClientAccount.Close(ts, accountClient, _cashDesk, accountClient.Money, _cashdeskMoney, 0, TimeCheck, false, ge);
                    continue;
                }

                // Card-sale and pledge entries reach this point, and they must carry a Card. An
                // uncommitted card is registered to the organization when forced registration is
                // on or its media type generates codes.
                if (ge.Card.IsNotCommitted)
                {
                    if (_registerCard || ge.Card.MediaType.CodeEmitType == CodeEmit.Generated)
                    {
                        CardAccessor.RegisterCard(ge.Card, _organization);
                    }
                }
                var sellCard = ge.Card;
                // A FirstCard's owner becomes the client of this entry.
                if (ge.FirstCard != null)
                {
                    ge.SetSuperAccount(ge.FirstCard.Owner);
                }
                var client = ge.Client;
                // For a missing, uncommitted or non-operatable client, a pledge client is reused
                // and renamed to Comment. Otherwise, when there is no FirstCard, a new Client
                // account named from Comment is inserted and given the entry's category if one is
                // set.
                if (ge.Client == null || ge.Client.IsNotCommitted || !ge.Client.IsOperatable)
                {
                    var superAccountAccessor = StockDataAccess<SuperAccount, SuperAccountAccessor>.CreateInstance();
                    if (ge.CLIENTPledge != null)
                    {
                        client = ge.CLIENTPledge;
                        client.Name = ge.Comment;
                        superAccountAccessor.Update(client);
                    }
                    else if (ge.FirstCard == null)
                    {
                        client = Stock.CreateInstance<SuperAccount>();
                        client.Type = SuperAccountType.Client;
                        client.Name = ge.Comment;
                        superAccountAccessor.Insert(client);
                        if (ge.Category != null)
                        {
                            client.ClientCategory = ge.Category;
                            superAccountAccessor.Update(client);
                        }
                    }
                    ge.SetSuperAccount(client);
                    // Personal info is stored against the client just assigned, so a newly created
                    // client receives it under its new Id.
                    if (ge.PersInfo != null)
                    {
                        using (var db = new DbManager())
                        {
                            var personalInfoAccessor = StockDataAccess<PersonalInfo, PersonalInfoAccessor>.CreateInstance();
                            ge.PersInfo.SuperAccountId = ge.Client.Id;
                            personalInfoAccessor.Insert(db, ge.PersInfo);
                        }
                    }
                }
                // Non-debt entries pay now. Debt entries need the client to own a Money stock, so
                // one is inserted with a zero balance in the cash desk's currency.
                if (!ge.Debt)
                {
                    SellMoney(ge, payer, ts);
                }
                else if (client.Money == null)
                {
                    var moneyClient = Money.Create(0, _cashDesk.Money.Currency, client);
                    StockDataAccess<Money, MoneyAccessor>.CreateInstance().Insert(moneyClient);
                }
                var clientMoney = client.Money;
                // Pledge types give the card out against ge.Price, card-sale types sell it, and
                // any other type throws Cashier_NoType.
                switch (ge.Typegood)
                {
                    case GoodsEntryEx.TypeGood.Pledge:
                    case GoodsEntryEx.TypeGood.PledgeExisting:
                        GiveOutCard(client, sellCard, clientMoney, ge.Price, ts, ge);
                        break;
                    case GoodsEntryEx.TypeGood.CardSell:
                    case GoodsEntryEx.TypeGood.CardSellExisting:
                        SellCard(client, sellCard, clientMoney, ge.Price, ts, ge);
                        break;
                    default:
                        throw new CashierException(Resources.Cashier_NoType);
                }
            }
        }
    }
}
