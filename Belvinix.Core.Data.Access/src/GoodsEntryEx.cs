/*
 * Represents one line of a shop check and carries the good, card, client, booking, locker and
 * bonus data that other code fills in and reads. The price comes from PriceBase, which is either
 * wrapped from a fixed amount or calculated by the shared PriceManager from the entry's
 * PriceContext; Price then subtracts Discount from it. When the stock constructor sees a good
 * whose time pattern needs schedules, it skips the calculation, and PriceBase stays null until
 * CalculatePrice is called. Client resolves to an account set through SetSuperAccount, or else to
 * the card's owner when that owner is a client. The card wrappers return empty strings or zero
 * when there is no matching card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Bookings;
using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.Pos;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.StrictTickets;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Common.Misc;
using BLToolkit.Data;

namespace Belvinix.Core.Data.Access
{
    /// <summary>
    ///     Позиция чека для продажи в магазине
    /// </summary>
    public class GoodsEntryEx : GoodsEntry, ICheckDetailId
    {
        /// <summary>
        /// Билдер цен из единого источника
        /// </summary>
        private static readonly PriceManager _priceManager = PriceManager.Instance;

        public bool Debt;
        /// <summary>
        /// Starts as true on every new entry, while the other flags start as false.
        /// </summary>
        public bool PlanPaidZone = true;

        /// <summary>
        ///     Скидка.
        /// </summary>
        public decimal Discount;

        /// <summary>
        ///     Тип позиции
        /// </summary>
        public TypeGood Typegood;

        /// <summary>
        ///     Комментарий
        /// </summary>
        public string Comment;

        public decimal SumAccount;

        public decimal BonusAmount;

        public decimal BonusAmountToAdd;

        public bool CanAddBonus;

        public bool CanPayBonus;

        public bool Linked;

        public int OrderId;

        public Card FirstCard;

        public FacilityType FacilitiyType;

        public decimal PriceOld;

        public AccountStock Good;

        #region TimeSpan

        public DateTime? From;
        public DateTime? To;
        public DateTime? PaidTo;

        public DateTime? SellDateTime;

        /// <summary>
        ///     Данные для бронирования
        /// </summary>
        public BookingSpan Span;

        #endregion

        #region Клиент

        public SuperAccount CLIENT;
        public bool ReturnAccountManualSet;
        public SuperAccount CLIENTPledge;
        public Card CardKurs;
        public DateTime DT;
        public decimal Sum_Close;

        /// <summary>
        ///     Количество минут.
        /// </summary>
        public decimal AmountMinutes;

        #endregion

        #region PersonalInfo

        public PersonalInfo PersInfo;

        public bool ToAccount;
        
        public bool? MustToAccount;

        #endregion            

        public decimal RealPrice;

        /// <summary>
        ///     Id организации от которого ведется продажа
        /// </summary>
        public int Idorganisation;

        public GoodsEntryEx LinkedGoods = null;

        public string LockerName;
        public bool FreeLocker;
        public bool NewLocker;

        public PaidZone Zone;
        public string TimePatternName;
        public string SpecPrice;
        public object PaidZoneResultStorage;

        public bool MoneyNotEnoughPolitics;

        public bool IsDebtClosingEntry;

        public ClientCategory Category;

        /// <summary>
        /// Информация о мероприятии, на которое выполнено бронирование
        /// </summary>
        private List<ActivityBookingInfo> _activityBookingInfo;

        public string PlaceFullName;

        /// <summary>
        /// Id зала 
        /// </summary>
        public int PlaceId;

        /// <summary>
        /// Id активности
        /// </summary>
        public int ActivityId;


        /// <summary>
        /// Gives an entry with empty text and no price source: Good, PriceContext and PriceBase
        /// stay null, so Price cannot be read until PriceBase is set.
        /// </summary>
        public GoodsEntryEx() : base(string.Empty)
        {

        }

        /// <summary>
        /// Wraps the given price as the base, so a price of 500 with Discount 50 reads as 450.
        /// PriceContext is left null.
        /// </summary>
        public GoodsEntryEx(string text, decimal price) : base(text, price)
        {
            PriceBase = PriceStack.CreateInstance(false, price);
        }

        /// <summary>
        /// Good must be assigned before SchedulesNeeded is read, because that property inspects
        /// Good.
        /// </summary>
        public GoodsEntryEx(AccountStock good, Card card, PriceContext pc) : base(good.Name)
        {
            Good = good;
            PriceContext = pc;
            Card = card;

            // Abonement goods start with their type's default length in minutes.
            if (good is AbonementTypeStock)
            {
                AmountMinutes = ((AbonementTypeStock)good).AbonementType.DefaultAmountInMinutes;
            }

            // Goods that need schedules are priced later, so Price must not be read until
            // CalculatePrice has run.
            if (!SchedulesNeeded)
            {
                CalculatePrice();
            }
        }

        /// <summary>
        /// Replaces PriceBase with the manager's result for the PriceContext object passed to the
        /// stock constructor. It can be called again to reprice the entry.
        /// </summary>
        public void CalculatePrice()
        {
            PriceBase = _priceManager.Calculate(PriceContext);
        }

        #region ICheckDetailed

        public Card Card { get; set; }

        public PriceContext PriceContext { get; private set; }

        public int CheckDetailId { get; set; }

        public int? SellCheckDetailId { get; set; }

        /// <summary>
        /// Has no lower bound: a base of 1200 with Discount 200 gives 1000, and a Discount larger
        /// than the base gives a negative price.
        /// </summary>
        public override decimal Price
        {
            get { return PriceBase.Amount - Discount; }
        }

        public PriceStack PriceBase { get; private set; }

        #endregion

        #region Обертки к реализуемому интерфейсу ICheckDetailed

        /// <summary>
        /// Код карты
        /// </summary>
        public string CardCode
        {
            // Returns an empty code when there is no card, and IsNotCardSellOrPledge reads that as
            // "not a card line".
            get { return Card==null  ? string.Empty : ((CategoriedStockWithCode)Card).Code; }
        }

        /// <summary>
        /// Отображаемое имя карты
        /// </summary>
        public string CardDisplayName
        {
            get { return Card== null ? string.Empty : Card.DisplayName; }
        }

        /// <summary>
        /// Серия билета строгой отчетности
        /// </summary>
        public string TicketSet
        {
            get
            {
                // Only strict-reporting tickets have a series, so any other card, or no card at
                // all, yields an empty string.
                StrictTicket strictCard = Card as StrictTicket;
                if (strictCard == null)
                {
                    return "";
                }

                return strictCard.TicketSet;
            }
        }

        /// <summary>
        /// Номер билета строгой отчетности
        /// </summary>
        public int TicketNumber
        {
            get
            {
                // Returns 0 when the card is missing or is not a strict ticket.
                StrictTicket strictCard = Card as StrictTicket;
                if (strictCard == null)
                {
                    return 0;
                }

                return strictCard.TicketNumber;
            }
        }

        private SuperAccount _client;

        public SuperAccount Client
        {
            get
            {
                // An account set explicitly through SetSuperAccount takes priority over the card
                // owner.
                if (_client != null)
                {
                    return _client;
                }

                // Card.Owner is dereferenced whenever a card is present. A non-client owner yields
                // null.
                if (Card != null && Card.Owner.IsClient)
                {
                    return Card.Owner;
                }
                return null;
            }
            private set { _client = value; }
        }


        /// <summary>
        /// Установка SuperAccount, когда вместо Card указывается SuperAccount
        /// </summary>
        /// <param name="superAccount"></param>
        public void SetSuperAccount(SuperAccount superAccount)
        {
            // Passing null clears the explicit account, so Client falls back to the card's owner
            // again.
            Client = superAccount;
        }


        #region BeforePrinted

        public event EventHandler<BeforeTransactionEventArgs> BeforePrinted;

        /// <summary>
        /// Hands the caller's DbManager to the handlers so they can work on the same connection.
        /// Nothing happens when there are no subscribers.
        /// </summary>
        public void OnBeforePrinted(DbManager db)
        {
            if (BeforePrinted != null)
            {
                BeforePrinted(this, new BeforeTransactionEventArgs {DbManager = db});
            }
        }

        public class BeforeTransactionEventArgs : EventArgs
        {
            public DbManager DbManager { get; set; }
        }
        #endregion

        /// <summary>
        /// Возвращает true если эта позиция чека не продажа карты\залог
        /// </summary>
        /// <returns></returns>
        public bool IsNotCardSellOrPledge()
        {
            // An entry counts as a card sale or pledge only if it has a card code and one of the
            // four types. For example, Sell with code "123" gives false, while Close with the same
            // code gives true. The aliases CardSell, Selling, Price, CardPledge, CardSellExisting
            // and PledgeExisting match too, because they share these values.
            return string.IsNullOrEmpty(CardCode) || // Это не карта
            (!(Typegood == TypeGood.OpenPledge || Typegood == TypeGood.OpenSell // Это не продажа
                || Typegood == TypeGood.Sell || Typegood == TypeGood.Pledge) //Это не залог
            );
        }


        public bool IsCardSellOrPledge()
        {
            return !IsNotCardSellOrPledge();
        }
        #endregion

        #region Расписания

        public List<TimingSchedule> Schedules { get; set; }

        public bool SchedulesNeeded {
            get
            {
                // Goods without a time pattern never need schedules. Otherwise the pattern
                // decides, and it must be non-null.
                var goodWithTimePattern = Good as ITimePattern;
                if (goodWithTimePattern == null)
                {
                    return false;
                }
                return goodWithTimePattern.TimePattern.NeedsSchedule;
            }
        }

        #endregion


        /// <summary>
        /// Информация о мероприятии, на которое выполнено бронирование
        /// </summary>
        public List<ActivityBookingInfo> ActivityBookingInfo
        {
            get
            {
                return _activityBookingInfo;
            }
            set
            {
                // The list is stored before the derived fields are updated, so the getter returns
                // it even if the steps below throw.
                _activityBookingInfo = value;
                // Setting null clears PlaceFullName but leaves Text as it was.
                if (_activityBookingInfo == null)
                {
                    PlaceFullName = string.Empty;
                    return;
                }

                // Only the first booking drives Text and PlaceFullName. An empty list makes First
                // throw InvalidOperationException.
                var activityBookingInfo = _activityBookingInfo.First();
                // Abonement lines keep their own text instead of taking the activity's
                // description.
                if (!(Good is AbonementTypeStock))
                {
                    Text = activityBookingInfo.Description;
                }

                // The booked place must be a Place; the full name is built from its Id with parts
                // joined by a space.
                var place = (Place)activityBookingInfo.Place;
                PlaceFullName = PlaceHelper.GetPlaceFullName(place.Id , " ");
            }
        }

        /// <summary>
        ///     Тип позиции чека
        /// </summary>
        public enum TypeGood
        {
            /// <summary>
            /// The numeric value is what gets compared and stored. The aliases further down equal
            /// their targets, so code cannot tell them apart.
            /// </summary>
            None = 0,
            Pledge = 1,
            Sell = 2,
            Close = 3,
            OpenPledge = 4,
            OpenSell = 5,
            ResetAccount = 6,
            ZoneInput = 7,
            ZoneOutput = 8,
            ZoneOutputReal = 9,
            AbonementTypeStock = 10,
            CountTicketTypeStock = 11,
            CountGoods = 12,
            ResourceCount = 13,
            Locker = 14,
            Money = 15,
            Insurance = 16,

            // Имена, которыми пользуется кассовое ядро (005): синонимы имеют то же значение
            Simple = None,
            /// <summary>
            /// Because these names share values with earlier members, a switch cannot list both an
            /// alias and its target as separate cases.
            /// </summary>
            TGZonePaid = ZoneInput,
            TGZonePaidOut = ZoneOutput,
            TGZonePaidOutByForce = ZoneOutputReal,
            CardSell = Sell,
            CardSellExisting = OpenSell,
            Sale = None,
            Selling = Sell,
            CardPledge = Pledge,
            PledgeExisting = OpenPledge,
            CloseAccount = Close,
            For_zakrit = Close,
            Booking = 17,
            /// <summary>
            /// Good is a third alias of None alongside Simple and Sale, while Booking and Card have
            /// values of their own.
            /// </summary>
            Good = None,
            Card = 19,
            ActivityAddto = 20,
            Service = 21,
            Abonement = 22,
            Resource = 23,
            SkiPassGivenOut = 24,
            ResourceGroup = 25,
            PackageResourcePart = 26,
            PackageDeprecatedResource = 27,
            ResourceFromAccount = 28,
            // проданная (не под залог) карта: продаётся по цене своего вида, как Sell
            Price = Sell,
            /// <summary>
            /// Explicit numbering picks up again at 30 after the Price alias of Sell.
            /// </summary>
            ResourceGroupContinuation = 30,
            For_zona = 31,
            For_strict_defekt = 32,
            Duble = 33,
            CloseDovorTime = 34,
            MoneyAbonement = 35,
            MoneyNash = 36,
            MoneyNashExceed = 37,
            MoneyCard = 38,
            MoneyRemoteControl = 39,
            MoneyBackTicket = 40,
            Badge = 41,
            Resume = 42,
            Discounts = 43,
            UnpaidOrdersCacheAndLeaseExpense = 44,
            Correction = 45,
            Media = 46,
            BookingOffsite = 47,
            Return = 48,
            CardNew = 49,
            CardRecharge = 50,
            AbonementSelling = 51,
            TicketSelling = 52,
            Penny = 53,
            Change = 54,
            TaxReturn = 55,
            Cause = 56,
            CashIn = 57,
            Collection = 58,
            TGCard = 59,
            TGCardKurs = 60
        }
    }
}
