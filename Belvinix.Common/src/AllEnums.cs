/*
 * Declares the enums that the program shares, each marked with LocalizedEnumConverter and with
 * per-field attributes that name a caption key. Many enums give one number several names. Such
 * aliases compare equal, cannot appear together as case labels of one switch, and repeat the
 * caption key of the name they copy, so whichever name reflection returns for a value, the key is
 * the same. StockName also marks its fields with good, pay-mean, classification, transparent and
 * measure attributes. The attribute classes in Belvinix.Common.Attributes scan these by reflection
 * to answer IsGood, IsPay, IsClassification, IsTransparrent and GetMeasure.
 */
namespace Belvinix.Common
{
    using System;
    using ALVITIA.Common.Caption;
    using Belvinix.Common;
    using Belvinix.Common.Attributes;
    using Belvinix.Common.Captions;
    using System.ComponentModel;

    /// <summary>
    /// Определяет тип активации
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum ActivateTypes
    {
        /// <summary>
        /// ActivateTypes has only two distinct numbers, 0 and 1. DaysToActivate and Calendarium
        /// merely rename them, so Enum.Parse of "Calendarium" gives Period (1), and a switch can
        /// list only one name per number.
        /// </summary>
        [Caption(typeof(ActivateTypesCaptions), "Days")]
        Days = 0,
        [Caption(typeof(ActivateTypesCaptions), "Period")]
        Period = 1,
        /// <summary>
        /// DaysToActivate equals Days (0) and repeats its caption key, so the caption does not
        /// depend on which of the two names Enum.GetName returns.
        /// </summary>
        [Caption(typeof(ActivateTypesCaptions), "Days")]
        DaysToActivate = Days,
        // активация в пределах дат CanActivateFrom - CanActivateTo (ActPeriodTerminator)
        [Caption(typeof(ActivateTypesCaptions), "Period")]
        Calendarium = Period,
    }

    /// <summary>
    /// Информация о статусе брони
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum ActivityBookingInfoStatus
    {
        /// <summary>
        /// The distinct numbers are 0 to 5 and 8, and every other member is an alias of one of
        /// them. No name has 6 or 7, so (ActivityBookingInfoStatus)6 is a value that Enum.IsDefined
        /// rejects.
        /// </summary>
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "None")]
        None = 0,
        /// <summary>
        /// Active (1) has the most aliases: Payed, OK, Booked, AutoBooked, New, BookingTransaction,
        /// IsStaff and CancelWithWriteoff. A test such as status == Booked is therefore also true
        /// for a status set to Payed.
        /// </summary>
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "Active")]
        Active = 1,
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "Used")]
        Used = 2,
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "Returned")]
        Returned = 3,
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "Using")]
        Using = 4,
        /// <summary>
        /// Free equals None (0), which is also default(ActivityBookingInfoStatus), so an unset
        /// status compares equal to Free.
        /// </summary>
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "None")]
        Free = None,
        /// <summary>
        /// PreBooked (5) is the one number behind Pending, NotPayed and NotConfirmed. An enum
        /// variable holds only the number, so once a value is stored these four cannot be told
        /// apart.
        /// </summary>
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "PreBooked")]
        PreBooked = 5,
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "PreBooked")]
        Pending = PreBooked,
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "PreBooked")]
        NotPayed = PreBooked,
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "PreBooked")]
        NotConfirmed = PreBooked,
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "Expired")]
        Expired = 8,
        // оплаченная бронь, которую ещё не использовали
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "Active")]
        Payed = Active,
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "Active")]
        OK = Active,
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "Active")]
        Booked = Active,
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "Active")]
        AutoBooked = Active,
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "Active")]
        New = Active,
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "Active")]
        BookingTransaction = Active,
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "Active")]
        IsStaff = Active,
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "Active")]
        CancelWithWriteoff = Active,
        // бронь, по которой клиент прошёл в зону и ещё не вышел
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "Using")]
        Confirmed = Using,
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "Using")]
        GoneOutFromPassMomentOnTableHead = Using,
        /// <summary>
        /// IsPassed is the only alias of Used (2).
        /// </summary>
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "Used")]
        IsPassed = Used,
        // возвращённая бронь: место свободно
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "Returned")]
        PayedReturned = Returned,
        /// <summary>
        /// Deleted and Canceled, like PayedReturned, equal Returned (3), so a deleted booking and a
        /// cancelled one hold the same value.
        /// </summary>
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "Returned")]
        Deleted = Returned,
        [Caption(typeof(ActivityBookingInfoStatusCaptions), "Returned")]
        Canceled = Returned,
    }

    /// <summary>
    /// BookingMode has seven distinct numbers, 0 to 6, and no aliases, so each name round-trips
    /// unchanged through ToString and Enum.Parse, and Booking (0) is the default.
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum BookingMode
    {
        [Caption(typeof(BookingModeCaptions), "Booking")]
        Booking = 0,
        [Caption(typeof(BookingModeCaptions), "Realization")]
        Realization = 1,
        [Caption(typeof(BookingModeCaptions), "Usual")]
        Usual = 2,
        [Caption(typeof(BookingModeCaptions), "BonusBooking")]
        BonusBooking = 3,
        [Caption(typeof(BookingModeCaptions), "ForPlanning")]
        ForPlanning = 4,
        [Caption(typeof(BookingModeCaptions), "PreDecided")]
        PreDecided = 5,
        [Caption(typeof(BookingModeCaptions), "Physical")]
        Physical = 6,
    }

    /// <summary>
    /// Тип брони
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum BookingScope
    {
        /// <summary>
        /// There are seven distinct numbers, 0 to 6, and no aliases. Local (0) is the default value
        /// of a BookingScope field.
        /// </summary>
        [Caption(typeof(BookingScopeCaptions), "Local")]
        Local = 0,
        [Caption(typeof(BookingScopeCaptions), "OnType")]
        OnType = 1,
        [Caption(typeof(BookingScopeCaptions), "Global")]
        Global = 2,
        [Caption(typeof(BookingScopeCaptions), "Club")]
        Club = 3,
        [Caption(typeof(BookingScopeCaptions), "OwnerBooking")]
        OwnerBooking = 4,
        [Caption(typeof(BookingScopeCaptions), "OwnerCategoryBooking")]
        OwnerCategoryBooking = 5,
        [Caption(typeof(BookingScopeCaptions), "ByDevice")]
        ByDevice = 6,
    }

    /// <summary>
    /// Генерация карт
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum CardGenerrateAlgorithm
    {
        /// <summary>
        /// There are four distinct numbers, 0 to 3. Gen2Of5, LockalHash, LotBarCode and Test rename
        /// them. For example, Test equals Default (0), so a value set to Test cannot be told apart
        /// from Default.
        /// </summary>
        [Caption(typeof(CardGenerrateAlgorithmCaptions), "Default")]
        Default = 0,
        [Caption(typeof(CardGenerrateAlgorithmCaptions), "Lot")]
        Lot = 1,
        [Caption(typeof(CardGenerrateAlgorithmCaptions), "DecHash")]
        DecHash = 2,
        [Caption(typeof(CardGenerrateAlgorithmCaptions), "TwoOfFiveWidhCheck")]
        TwoOfFiveWidhCheck = 3,
        [Caption(typeof(CardGenerrateAlgorithmCaptions), "TwoOfFiveWidhCheck")]
        Gen2Of5 = TwoOfFiveWidhCheck,
        [Caption(typeof(CardGenerrateAlgorithmCaptions), "DecHash")]
        LockalHash = DecHash,
        [Caption(typeof(CardGenerrateAlgorithmCaptions), "Lot")]
        LotBarCode = Lot,
        [Caption(typeof(CardGenerrateAlgorithmCaptions), "Default")]
        Test = Default,
    }

    /// <summary>
    /// Операции для стоимости
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum CardSellAction
    {
        /// <summary>
        /// SellCard, equal to Sell (0), is the only alias. RegisterPass, CreateNew and Stock follow
        /// Pledge (1) as 2, 3 and 4.
        /// </summary>
        [Caption(typeof(CardSellActionCaptions), "Sell")]
        Sell = 0,
        [Caption(typeof(CardSellActionCaptions), "Pledge")]
        Pledge = 1,
        [Caption(typeof(CardSellActionCaptions), "Sell")]
        SellCard = Sell,
        [Caption(typeof(CardSellActionCaptions), "RegisterPass")]
        RegisterPass = 2,
        [Caption(typeof(CardSellActionCaptions), "CreateNew")]
        CreateNew = 3,
        [Caption(typeof(CardSellActionCaptions), "Stock")]
        Stock = 4,
    }

    /// <summary>
    /// There are four distinct numbers. Generated, GenCode and GenerateInDk equal Generate (1), and
    /// ReadFromMedia equals Read (0), so ToString on any of them returns one of the names that
    /// share the number, not necessarily the name written in code.
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum CodeEmit
    {
        [Caption(typeof(CodeEmitCaptions), "Read")]
        Read = 0,
        [Caption(typeof(CodeEmitCaptions), "Generate")]
        Generate = 1,
        [Caption(typeof(CodeEmitCaptions), "Generate")]
        Generated = Generate,
        [Caption(typeof(CodeEmitCaptions), "Generate")]
        GenCode = Generate,
        [Caption(typeof(CodeEmitCaptions), "Generate")]
        GenerateInDk = Generate,
        [Caption(typeof(CodeEmitCaptions), "Read")]
        ReadFromMedia = Read,
        [Caption(typeof(CodeEmitCaptions), "BarCode")]
        BarCode = 2,
        [Caption(typeof(CodeEmitCaptions), "ReelCard")]
        ReelCard = 3,
    }

    /// <summary>
    /// The numbers are 0, 1 and -1, so the underlying int can be negative. Leave and Exclude equal
    /// Non (0), and Include equals Increment (1).
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum CounterAction
    {
        [Caption(typeof(CounterActionCaptions), "Non")]
        Non = 0,
        [Caption(typeof(CounterActionCaptions), "Increment")]
        Increment = 1,
        /// <summary>
        /// Decrement is -1, not 2. Casting any int outside -1, 0 and 1, such as 2, gives a value
        /// with no name.
        /// </summary>
        [Caption(typeof(CounterActionCaptions), "Decrement")]
        Decrement = -1,
        [Caption(typeof(CounterActionCaptions), "Non")]
        Leave = Non,
        [Caption(typeof(CounterActionCaptions), "Non")]
        Exclude = Non,
        [Caption(typeof(CounterActionCaptions), "Increment")]
        Include = Increment,
        [Caption(typeof(CounterActionCaptions), "Increment")]
        Subtract = Increment,
    }

    /// <summary>
    /// Политика при недостаточной сумме
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum MoneyNotEnoughPolitics
    {
        /// <summary>
        /// The numbers run from 0 to 19 without gaps. Fail (1) has four aliases (Exception,
        /// FailIfNotEnough, Deny, Forbid), Ignore (0) has PayAnyway, and TakeAll (2) has
        /// PartlyWriteOff. Every member from Disable on has its own number.
        /// </summary>
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "Ignore")]
        Ignore = 0,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "Fail")]
        Fail = 1,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "TakeAll")]
        TakeAll = 2,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "Fail")]
        Exception = Fail,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "Fail")]
        FailIfNotEnough = Fail,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "Fail")]
        Deny = Fail,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "Fail")]
        Forbid = Fail,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "Ignore")]
        PayAnyway = Ignore,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "TakeAll")]
        PartlyWriteOff = TakeAll,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "Disable")]
        Disable = 3,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "Enable")]
        Enable = 4,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "Terminate")]
        Terminate = 5,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "NoMore")]
        NoMore = 6,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "DenyAndTerminate")]
        DenyAndTerminate = 7,
        /// <summary>
        /// Default is the number 8, not 0. default(MoneyNotEnoughPolitics) is therefore Ignore, not
        /// the member named Default.
        /// </summary>
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "Default")]
        Default = 8,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "NoGive")]
        NoGive = 9,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "Block")]
        Block = 10,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "Propagate")]
        Propagate = 11,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "TakeAvailableFormSpStockWithEnoughException")]
        TakeAvailableFormSpStockWithEnoughException = 12,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "TakeAvailableFormSpStock")]
        TakeAvailableFormSpStock = 13,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "AddRetail")]
        AddRetail = 14,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "Rejected")]
        Rejected = 15,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "Affordable")]
        Affordable = 16,
        /// <summary>
        /// Unknown is an ordinary value, 17, in the middle of the range, not a zero value.
        /// </summary>
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "Unknown")]
        Unknown = 17,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "BlockAll")]
        BlockAll = 18,
        [Caption(typeof(MoneyNotEnoughPoliticsCaptions), "StockOverdraft")]
        StockOverdraft = 19,
    }

    /// <summary>
    /// Статус заказа
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum PlaceReserveStatus
    {
        /// <summary>
        /// PlaceReserveStatus has nine distinct numbers, 0 to 8, and no aliases, so None (0) is the
        /// default and each name maps to exactly one number.
        /// </summary>
        [Caption(typeof(PlaceReserveStatusCaptions), "None")]
        None = 0,
        [Caption(typeof(PlaceReserveStatusCaptions), "Bought")]
        Bought = 1,
        [Caption(typeof(PlaceReserveStatusCaptions), "BoughtPartially")]
        BoughtPartially = 2,
        [Caption(typeof(PlaceReserveStatusCaptions), "Expired")]
        Expired = 3,
        [Caption(typeof(PlaceReserveStatusCaptions), "Deleted")]
        Deleted = 4,
        [Caption(typeof(PlaceReserveStatusCaptions), "Active")]
        Active = 5,
        [Caption(typeof(PlaceReserveStatusCaptions), "Archived")]
        Archived = 6,
        [Caption(typeof(PlaceReserveStatusCaptions), "Booked")]
        Booked = 7,
        [Caption(typeof(PlaceReserveStatusCaptions), "Mixed")]
        Mixed = 8,
    }

    /// <summary>
    /// PoolDirection has only two values, and Export (0) is the default.
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum PoolDirection
    {
        [Caption(typeof(PoolDirectionCaptions), "Export")]
        Export = 0,
        [Caption(typeof(PoolDirectionCaptions), "Import")]
        Import = 1,
    }

    /// <summary>
    /// Тип обработки проходов
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum ProcessingType
    {
        /// <summary>
        /// ProcessingType has six distinct numbers, 0 to 5, and no aliases. Internal (0) is the
        /// default.
        /// </summary>
        [Caption(typeof(ProcessingTypeCaptions), "Internal")]
        Internal = 0,
        [Caption(typeof(ProcessingTypeCaptions), "Cft")]
        Cft = 1,
        [Caption(typeof(ProcessingTypeCaptions), "Sberbank")]
        Sberbank = 2,
        [Caption(typeof(ProcessingTypeCaptions), "CLM")]
        CLM = 3,
        [Caption(typeof(ProcessingTypeCaptions), "Arcus2")]
        Arcus2 = 4,
        [Caption(typeof(ProcessingTypeCaptions), "TNG")]
        TNG = 5,
    }

    /// <summary>
    /// Any and Permanent alias All (0) and NoOneTime (1). Unknown is 3, after OneTime and not at 0,
    /// so an unset field reads as All, not Unknown.
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum ReaderUseType
    {
        [Caption(typeof(ReaderUseTypeCaptions), "All")]
        All = 0,
        [Caption(typeof(ReaderUseTypeCaptions), "NoOneTime")]
        NoOneTime = 1,
        [Caption(typeof(ReaderUseTypeCaptions), "OneTime")]
        OneTime = 2,
        [Caption(typeof(ReaderUseTypeCaptions), "All")]
        Any = All,
        [Caption(typeof(ReaderUseTypeCaptions), "NoOneTime")]
        Permanent = NoOneTime,
        [Caption(typeof(ReaderUseTypeCaptions), "Unknown")]
        Unknown = 3,
    }

    /// <summary>
    /// Метод округления
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum RoundType
    {
        /// <summary>
        /// None is 0. Round aliases Math (1), Up aliases Max (2), and Min (3) has no alias.
        /// </summary>
        [Caption(typeof(RoundTypeCaptions), "None")]
        None = 0,
        [Caption(typeof(RoundTypeCaptions), "Math")]
        Math = 1,
        [Caption(typeof(RoundTypeCaptions), "Max")]
        Max = 2,
        [Caption(typeof(RoundTypeCaptions), "Min")]
        Min = 3,
        [Caption(typeof(RoundTypeCaptions), "Math")]
        Round = Math,
        [Caption(typeof(RoundTypeCaptions), "Max")]
        Up = Max,
    }

    /// <summary>
    /// Тип расписания
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum ScheduleType
    {
        /// <summary>
        /// ScheduleType has seven distinct numbers, 0 to 6, and no aliases. Timing (0) is the
        /// default.
        /// </summary>
        [Caption(typeof(ScheduleTypeCaptions), "Timing")]
        Timing = 0,
        [Caption(typeof(ScheduleTypeCaptions), "Stirrup")]
        Stirrup = 1,
        [Caption(typeof(ScheduleTypeCaptions), "Minutes")]
        Minutes = 2,
        [Caption(typeof(ScheduleTypeCaptions), "TimetableWithCycle")]
        TimetableWithCycle = 3,
        [Caption(typeof(ScheduleTypeCaptions), "TimetableWithoutCycle")]
        TimetableWithoutCycle = 4,
        [Caption(typeof(ScheduleTypeCaptions), "Period")]
        Period = 5,
        [Caption(typeof(ScheduleTypeCaptions), "PersonSleep")]
        PersonSleep = 6,
    }

    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum ServicePointType
    {
        /// <summary>
        /// ProcatService equals Procat (2). StockName also has members named Procat and
        /// ProcatService, whose number is 19, so the two enums share names but not numbers:
        /// (StockName)ServicePointType.Procat is StockName 2, Currency.
        /// </summary>
        [Caption(typeof(ServicePointTypeCaptions), "CashDesk")]
        CashDesk = 0,
        [Caption(typeof(ServicePointTypeCaptions), "Checkpoint")]
        Checkpoint = 1,
        [Caption(typeof(ServicePointTypeCaptions), "Procat")]
        Procat = 2,
        [Caption(typeof(ServicePointTypeCaptions), "Procat")]
        ProcatService = Procat,
    }

    /// <summary>
    /// The attribute classes scan StockName by reflection. For each number they take the field that
    /// Enum.GetName returns and read its Classification, SkiGood, SkiPayMean, Transparrent and
    /// MesaureAttribute marks. GetMeasure returns "Count", "Time" or "None", and an empty string
    /// for a field without a measure attribute. SkiCategory lists may name members declared further
    /// down, such as MoneyPledge in Currency's list, because C# resolves enum constants regardless
    /// of their order.
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum StockName
    {
        /// <summary>
        /// Пустой объект
        /// </summary>
        [Depricated]
        [MesaureAttribute.None]
        [StockNameCaption("Null")]
        Null = 0,

        /// <summary>
        /// Деньги
        /// </summary>
        [StockNameCaption("Money")]
        [SkiPayMean]
        [MesaureAttribute.Count]
        Money = 1,

        /// <summary>
        /// Денежные операции
        /// </summary>
        [StockNameCaption("Currency")]
        [SkiCategory(new StockName[] { Money, MoneyPledge })]
        [Classification]
        [MesaureAttribute.None]
        Currency = 2,

        /// <summary>
        /// Абонемент
        /// </summary>
        [StockNameCaption("Abonement")]
        [SkiPayMean]
        [MesaureAttribute.Count]
        Abonement = 3,

        /// <summary>
        /// Тип абонемента
        /// </summary>
        [StockNameCaption("AbonementType")]
        [SkiCategory(new StockName[] { Abonement, AbonementTypeStock })]
        [Classification]
        [MesaureAttribute.None]
        AbonementType = 4,

        /// <summary>
        /// Абонемент на складе
        /// </summary>
        [StockNameCaption("AbonementTypeStock")]
        [Belvinix.Common.Attributes.SkiGood]
        [MesaureAttribute.Count]
        AbonementTypeStock = 5,

        /// <summary>
        /// Количество билетов
        /// </summary>
        [StockNameCaption("CountTicket")]
        [SkiPayMean]
        [MesaureAttribute.Count]
        CountTicket = 6,

        /// <summary>
        /// Тип билета
        /// </summary>
        [StockNameCaption("CountTicketType")]
        [SkiCategory(new StockName[] { CountTicket, CountTicketTypeStock })]
        [Classification]
        [MesaureAttribute.None]
        CountTicketType = 7,

        /// <summary>
        /// Билет
        /// </summary>
        [StockNameCaption("CountTicketTypeStock")]
        [SkiGood]
        [MesaureAttribute.Count]
        CountTicketTypeStock = 8,

        /// <summary>
        /// Товары
        /// </summary>
        [StockNameCaption("CountGoods")]
        [SkiGood]
        [MesaureAttribute.Count]
        CountGoods = 9,

        /// <summary>
        /// Категория товара
        /// </summary>
        [StockNameCaption("CountGoodsCategory")]
        [SkiCategory(new StockName[] { CountGoods })]
        [Classification]
        [MesaureAttribute.None]
        CountGoodsCategory = 10,

        /// <summary>
        /// Объект
        /// </summary>
        [StockNameCaption("Facility")]
        [SkiGood]
        [MesaureAttribute.Count]
        Facility = 11,

        /// <summary>
        /// Тип объекта
        /// </summary>
        [StockNameCaption("FacilityType")]
        [SkiCategory(new StockName[] { Facility })]
        [Classification]
        [MesaureAttribute.None]
        FacilityType = 12,

        /// <summary>
        /// Магазин
        /// </summary>
        [StockNameCaption("Inventory")]
        [SkiGood]
        [MesaureAttribute.Count]
        Inventory = 13,

        /// <summary>
        /// Категория каталога товаров
        /// </summary>
        [StockNameCaption("ProcatCategory")]
        [SkiCategory(new StockName[] { Inventory, ProcatCategoryStock, InventoryGroup })]
        [Classification]
        [MesaureAttribute.None]
        ProcatCategory = 14,

        /// <summary>
        /// Касса
        /// </summary>
        [StockNameCaption("CashDesk")]
        CashDesk = 17,

        /// <summary>
        /// КПП
        /// </summary>
        [StockNameCaption("Checkpoint")]
        Checkpoint = 18,

        /// <summary>
        /// Like CashDesk and Checkpoint, ProcatService carries only a caption, so IsGood, IsPay,
        /// IsClassification and IsTransparrent return false and GetMeasure returns an empty string.
        /// No name uses 15 or 16.
        /// </summary>
        [StockNameCaption("ProcatService")]
        ProcatService = 19,

        /// <summary>
        /// Аккаунт
        /// </summary>
        [StockNameCaption("SuperAccount")]
        SuperAccount = 20,

        /// <summary>
        /// Карта
        /// </summary>
        [StockNameCaption("Card")]
        [SkiGood]
        [MesaureAttribute.Count]
        Card = 21,

        /// <summary>
        /// Залог
        /// </summary>
        [StockNameCaption("MoneyPledge")]
        [SkiPayMean]
        [MesaureAttribute.Count]
        MoneyPledge = 22,

        /// <summary>
        /// Рассписание
        /// </summary>
        [StockNameCaption("Schedule")]
        Schedule = 24,

        /// <summary>
        /// Calendar and TimePattern, like Schedule, carry only a caption. No name uses 23.
        /// </summary>
        [StockNameCaption("Calendar")]
        Calendar = 25,

        [StockNameCaption("TimePattern")]
        TimePattern = 26,

        /// <summary>
        /// Категория каталога товаров для аренды
        /// </summary>
        [StockNameCaption("ProcatCategoryStock")]
        [SkiGood]
        [MesaureAttribute.Time]
        ProcatCategoryStock = 27,

        /// <summary>
        /// Тип скидки
        /// </summary>
        [StockNameCaption("DiscountType")]
        [SkiCategory(new StockName[] { Discount })]
        [Classification]
        [MesaureAttribute.None]
        DiscountType = 28,

        /// <summary>
        /// Скидка
        /// </summary>
        [StockNameCaption("Discount")]
        [SkiPayMean]
        [MesaureAttribute.Count]
        Discount = 29,

        /// <summary>
        /// Личные данные клиента
        /// </summary>
        [StockNameCaption("PersonalInfo")]
        PersonalInfo = 30,

        /// <summary>
        /// Because of System.Obsolete, any code that names StockName.DiscountCard gets a compiler
        /// warning. No name uses 31.
        /// </summary>
        [Obsolete()]
        [Depricated]
        [StockNameCaption("DiscountCard")]
        DiscountCard = 32,

        /// <summary>
        /// Тип карты
        /// </summary>
        [StockNameCaption("CardMediaType")]
        [SkiCategory(new StockName[] { Card, StrictTicket })]
        [Classification]
        [MesaureAttribute.None]
        CardMediaType = 33,

        /// <summary>
        /// Тип бонусов
        /// </summary>
        [StockNameCaption("BonusType")]
        [SkiCategory(new StockName[] { Bonus })]
        [Classification]
        [MesaureAttribute.None]
        BonusType = 34,

        /// <summary>
        /// Бонус
        /// </summary>
        [StockNameCaption("Bonus")]
        [SkiPayMean]
        [MesaureAttribute.Count]
        Bonus = 35,

        /// <summary>
        /// Order and its alias LeaseOrder both carry Depricated, while OrderDetails (37) and its
        /// alias OrderDetail do not.
        /// </summary>
        [Depricated]
        [StockNameCaption("Order")]
        Order = 36,

        [StockNameCaption("OrderDetails")]
        OrderDetails = 37,

        /// <summary>
        /// Базовый тариф
        /// </summary>
        [StockNameCaption("BaseTariff")]
        BaseTariff = 38,

        /// <summary>
        /// Группа каталога товаров для магазина
        /// </summary>
        [StockNameCaption("InventoryGroup")]
        [SkiGood]
        [MesaureAttribute.Count]
        InventoryGroup = 39,

        /// <summary>
        /// Строгий билет
        /// </summary>
        [StockNameCaption("StrictTicket")]
        [SkiGood]
        [MesaureAttribute.Count]
        StrictTicket = 40,

        /// <summary>
        /// Абонемент по посещениям
        /// </summary>
        [StockNameCaption("PaidZoneVisit")]
        [SkiGood]
        [MesaureAttribute.Count]
        PaidZoneVisit = 41,

        /// <summary>
        /// Временной абонемент
        /// </summary>
        [StockNameCaption("PaidZoneTime")]
        [SkiGood]
        [Attributes.MesaureAttribute.Time]
        PaidZoneTime = 42,

        /// <summary>
        /// Абонемент
        /// </summary>
        [StockNameCaption("PaidZone")]
        [SkiCategory(new StockName[] { PaidZoneVisit, PaidZoneTime })]
        [Classification]
        [MesaureAttribute.None]
        PaidZone = 43,

        /// <summary>
        /// Хранение залога
        /// </summary>
        [Obsolete()]
        [Depricated]
        [StockNameCaption("StoredPledge")]
        StoredPledge = 44,

        /// <summary>
        /// Метка
        /// </summary>
        [StockNameCaption("Tag")]
        Tag = 45,

        /// <summary>
        /// AccountTag, like Tag, carries only a caption. TagAccount and StockTag below are its
        /// aliases.
        /// </summary>
        [StockNameCaption("AccountTag")]
        AccountTag = 46,

        /// <summary>
        /// Ресурс
        /// </summary>
        [StockNameCaption("Resource")]
        [SkiCategory(new StockName[] { ResourceCount, ResourceTime })]
        [Classification]
        [MesaureAttribute.None]
        Resource = 47,

        /// <summary>
        /// ResourceCount and ResourceTime are the two kinds listed in Resource's category. They
        /// differ only in measure, so GetMeasure(ResourceCount) is "Count" and
        /// GetMeasure(ResourceTime) is "Time".
        /// </summary>
        [StockNameCaption("ResourceCount")]
        [SkiGood]
        [MesaureAttribute.Count]
        ResourceCount = 48,

        /// <summary>
        /// Ресурс по времени
        /// </summary>
        [StockNameCaption("ResourceTime")]
        [SkiGood]
        [Attributes.MesaureAttribute.Time]
        ResourceTime = 49,

        /// <summary>
        /// ClientCategory has only a caption, so every Is* check returns false for it.
        /// </summary>
        [StockNameCaption("ClientCategory")]
        ClientCategory = 50,

        /// <summary>
        /// Путевка
        /// </summary>
        [StockNameCaption("Kursovka")]
        [Depricated]
        Kursovka = 51,

        /// <summary>
        /// Деталь путевки
        /// </summary>
        [StockNameCaption("KursovkaDetail")]
        KursovkaDetail = 52,

        /// <summary>
        /// Пакет
        /// </summary>
        [StockNameCaption("Packet")]
        [SkiGood]
        [MesaureAttribute.Count]
        Packet = 53,

        /// <summary>
        /// Тип пакета
        /// </summary>
        [StockNameCaption("PacketType")]
        [SkiCategory(new StockName[] { Packet })]
        [Classification]
        [MesaureAttribute.None]
        PacketType = 54,

        /// <summary>
        /// Деталь пакета
        /// </summary>
        [StockNameCaption("PacketDetail")]
        PacketDetail = 55,

        /// <summary>
        /// Расписание времени
        /// </summary>
        [StockNameCaption("TimingSchedule")]
        TimingSchedule = 56,

        /// <summary>
        /// Касса
        /// </summary>
        [StockNameCaption("Kkm")]
        Kkm = 57,

        /// <summary>
        /// Тип шкафчика
        /// </summary>
        [StockNameCaption("LockerType")]
        [SkiCategory(new [] { Locker })]
        [Classification]
        [MesaureAttribute.None]
        LockerType = 58,

        /// <summary>
        /// Шкафчик
        /// </summary>
        [StockNameCaption("Locker")]
        [SkiGood]
        [MesaureAttribute.Count]
        Locker = 59,

        /// <summary>
        /// SuperAccountRelationType and AgreementType below carry only captions, so every Is* check
        /// returns false and GetMeasure returns an empty string.
        /// </summary>
        [StockNameCaption("SuperAccountRelationType")]
        SuperAccountRelationType = 60,

        [StockNameCaption("AgreementType")]
        AgreementType = 61,

        /// <summary>
        /// Складской счет для аккаунта брони
        /// </summary>
        [StockNameCaption("BookingAccountStock")]
        [Transparrent]
        [SkiGood]
        [MesaureAttribute.Count]
        BookingAccountStock = 62,

        /// <summary>
        /// Складской счет для анонимного аккаунта брони
        /// </summary>
        [StockNameCaption("AnonimousBookingAccountStock")]
        [Transparrent]
        [SkiGood]
        [MesaureAttribute.Count]
        AnonimousBookingAccountStock = 63,

        /// <summary>
        /// new[] { StockName.Insurance } is inferred as StockName[]. The attributes appear in a
        /// different order than on other categories, which does not affect the lookup, because each
        /// scan asks for one attribute type.
        /// </summary>
        [StockNameCaption("InsuranceCategory")]
        [Classification]
        [MesaureAttribute.None]
        [SkiCategory(new[] { StockName.Insurance })]
        InsuranceCategory = 64,

        /// <summary>
        /// Страховка
        /// </summary>
        [StockNameCaption("Insurance")]
        [SkiGood]
        [MesaureAttribute.Count]
        Insurance = 65,

        // Другие написания тех же видов учета: то же значение и те же атрибуты,
        // так как Enum.GetName для общего значения может вернуть любое из имен.
        [Depricated]
        [MesaureAttribute.None]
        [StockNameCaption("Null")]
        None = Null,
        /// <summary>
        /// Each of these aliases equals Null (0), the default of StockName, so an unassigned field
        /// compares equal to Null, None, Undefined, Undefinded, Unknown, UnknownStock and Empty at
        /// once.
        /// </summary>
        [Depricated]
        [MesaureAttribute.None]
        [StockNameCaption("Null")]
        Undefined = Null,
        [Depricated]
        [MesaureAttribute.None]
        [StockNameCaption("Null")]
        Undefinded = Null,
        [Depricated]
        [MesaureAttribute.None]
        [StockNameCaption("Null")]
        Unknown = Null,
        [Depricated]
        [MesaureAttribute.None]
        [StockNameCaption("Null")]
        UnknownStock = Null,
        [Depricated]
        [MesaureAttribute.None]
        [StockNameCaption("Null")]
        Empty = Null,
        /// <summary>
        /// MoneyStock, TMoney and, further down, Invent, InCash and MoneyBR all equal Money (1), so
        /// IsPay returns true and GetMeasure returns "Count" for every one of them.
        /// </summary>
        [StockNameCaption("Money")]
        [SkiPayMean]
        [MesaureAttribute.Count]
        MoneyStock = Money,
        [StockNameCaption("Money")]
        [SkiPayMean]
        [MesaureAttribute.Count]
        TMoney = Money,
        /// <summary>
        /// AbonementStock equals AbonementTypeStock (5). The fully qualified attribute name is the
        /// same SkiGoodAttribute as elsewhere.
        /// </summary>
        [StockNameCaption("AbonementTypeStock")]
        [Belvinix.Common.Attributes.SkiGood]
        [MesaureAttribute.Count]
        AbonementStock = AbonementTypeStock,
        /// <summary>
        /// Ticket equals CountTicket (6), a pay mean, while TicketStock below equals
        /// CountTicketTypeStock (8), a good. IsPay(Ticket) is true and IsGood(Ticket) is false, and
        /// the reverse holds for TicketStock.
        /// </summary>
        [StockNameCaption("CountTicket")]
        [SkiPayMean]
        [MesaureAttribute.Count]
        Ticket = CountTicket,
        /// <summary>
        /// TicketType equals CountTicketType (7), so IsClassification(TicketType) is true.
        /// </summary>
        [StockNameCaption("CountTicketType")]
        [SkiCategory(new StockName[] { CountTicket, CountTicketTypeStock })]
        [Classification]
        [MesaureAttribute.None]
        TicketType = CountTicketType,
        [StockNameCaption("CountTicketTypeStock")]
        [SkiGood]
        [MesaureAttribute.Count]
        TicketStock = CountTicketTypeStock,
        [StockNameCaption("CountTicketTypeStock")]
        [SkiGood]
        [MesaureAttribute.Count]
        CountTicketStock = CountTicketTypeStock,
        /// <summary>
        /// CountGood and Count both equal CountGoods (9), a good measured by count.
        /// </summary>
        [StockNameCaption("CountGoods")]
        [SkiGood]
        [MesaureAttribute.Count]
        CountGood = CountGoods,
        [StockNameCaption("CountGoods")]
        [SkiGood]
        [MesaureAttribute.Count]
        Count = CountGoods,
        /// <summary>
        /// CountGoodCategory and GoodType equal CountGoodsCategory (10), a classification whose
        /// list names only CountGoods.
        /// </summary>
        [StockNameCaption("CountGoodsCategory")]
        [SkiCategory(new StockName[] { CountGoods })]
        [Classification]
        [MesaureAttribute.None]
        CountGoodCategory = CountGoodsCategory,
        [StockNameCaption("CountGoodsCategory")]
        [SkiCategory(new StockName[] { CountGoods })]
        [Classification]
        [MesaureAttribute.None]
        GoodType = CountGoodsCategory,
        /// <summary>
        /// InventoryBase equals Inventory (13), a good measured by count.
        /// </summary>
        [StockNameCaption("Inventory")]
        [SkiGood]
        [MesaureAttribute.Count]
        InventoryBase = Inventory,
        // деньги, которыми прокат берёт плату (расчёт вызова кассира: записи с контекстом цены, перерасход)
        [StockNameCaption("Money")]
        [SkiPayMean]
        [MesaureAttribute.Count]
        Invent = Money,
        /// <summary>
        /// GroupNomenclature equals ProcatCategory (14). Its list spans Inventory,
        /// ProcatCategoryStock and InventoryGroup, and of these only ProcatCategoryStock is
        /// measured by "Time".
        /// </summary>
        [StockNameCaption("ProcatCategory")]
        [SkiCategory(new StockName[] { Inventory, ProcatCategoryStock, InventoryGroup })]
        [Classification]
        [MesaureAttribute.None]
        GroupNomenclature = ProcatCategory,
        /// <summary>
        /// StockName.Procat is 19, while ServicePointType.Procat is 2. The shared name does not
        /// mean a shared number.
        /// </summary>
        [StockNameCaption("ProcatService")]
        Procat = ProcatService,
        /// <summary>
        /// PhysicalCard, CardElectronic and UnregisteredCard are all the number 21, Card, so all
        /// three count as goods.
        /// </summary>
        [StockNameCaption("Card")]
        [SkiGood]
        [MesaureAttribute.Count]
        PhysicalCard = Card,
        [StockNameCaption("Discount")]
        [SkiPayMean]
        [MesaureAttribute.Count]
        DiscountAccessor = Discount,
        /// <summary>
        /// Person equals PersonalInfo (30), which carries only a caption.
        /// </summary>
        [StockNameCaption("PersonalInfo")]
        Person = PersonalInfo,
        [Depricated]
        [StockNameCaption("Order")]
        LeaseOrder = Order,
        [StockNameCaption("OrderDetails")]
        OrderDetail = OrderDetails,
        /// <summary>
        /// TariffStock and InventorySubscription both equal BaseTariff (38), which has no good,
        /// pay-mean or measure attribute.
        /// </summary>
        [StockNameCaption("BaseTariff")]
        TariffStock = BaseTariff,
        [StockNameCaption("BaseTariff")]
        InventorySubscription = BaseTariff,
        /// <summary>
        /// InventoryBaseActual equals InventoryGroup (39), not Inventory (13).
        /// </summary>
        [StockNameCaption("InventoryGroup")]
        [SkiGood]
        [MesaureAttribute.Count]
        InventoryBaseActual = InventoryGroup,
        [StockNameCaption("StrictTicket")]
        [SkiGood]
        [MesaureAttribute.Count]
        StrictTicketStock = StrictTicket,
        [StockNameCaption("PaidZoneVisit")]
        [SkiGood]
        [MesaureAttribute.Count]
        PaidZoneVisitStock = PaidZoneVisit,
        /// <summary>
        /// VisitStock equals Facility (11), not PaidZoneVisit (41). PaidZoneVisitStock above is the
        /// alias of PaidZoneVisit.
        /// </summary>
        [StockNameCaption("Facility")]
        [SkiGood]
        [MesaureAttribute.Count]
        VisitStock = Facility,
        [StockNameCaption("AccountTag")]
        TagAccount = AccountTag,
        [StockNameCaption("AccountTag")]
        StockTag = AccountTag,
        [StockNameCaption("ResourceCount")]
        [SkiGood]
        [MesaureAttribute.Count]
        ResourceCounter = ResourceCount,
        /// <summary>
        /// ResourceTimeCountera equals ResourceTime (49) and keeps its "Time" measure.
        /// </summary>
        [StockNameCaption("ResourceTime")]
        [SkiGood]
        [Attributes.MesaureAttribute.Time]
        ResourceTimeCountera = ResourceTime,
        [StockNameCaption("Packet")]
        [SkiGood]
        [MesaureAttribute.Count]
        PacketStock = Packet,
        [StockNameCaption("PacketType")]
        [SkiCategory(new StockName[] { Packet })]
        [Classification]
        [MesaureAttribute.None]
        PacketTypeStock = PacketType,
        /// <summary>
        /// Schedule2 equals TimingSchedule (56), not Schedule (24).
        /// </summary>
        [StockNameCaption("TimingSchedule")]
        Schedule2 = TimingSchedule,
        /// <summary>
        /// BookingAccount and AnonymousBookingAccount carry Transparrent like the numbers they
        /// alias, 62 and 63. These two numbers are the only ones for which IsTransparrent returns
        /// true.
        /// </summary>
        [StockNameCaption("BookingAccountStock")]
        [Transparrent]
        [SkiGood]
        [MesaureAttribute.Count]
        BookingAccount = BookingAccountStock,
        [StockNameCaption("AnonimousBookingAccountStock")]
        [Transparrent]
        [SkiGood]
        [MesaureAttribute.Count]
        AnonymousBookingAccount = AnonimousBookingAccountStock,

        // Виды учета, которые используют 004-007.
        // виды абонементов, которые дают правила обработки транзакций (призы)
        [SkiGood]
        Abonement1Zone30Days = 66,
        /// <summary>
        /// Like Abonement1Zone30Days above and the two members below, this is a good with no
        /// measure attribute, so IsGood is true and GetMeasure returns an empty string.
        /// </summary>
        [SkiGood]
        Abonement1Zone30DaysExtended = 67,
        [SkiGood]
        Abonement1Zone420Minutes = 68,
        [SkiGood]
        Abonement1Zone720Minutes = 69,
        /// <summary>
        /// Most members from here on are bare numbers with no attributes, so every Is* check
        /// returns false and GetMeasure returns an empty string.
        /// </summary>
        AbonementCategory = 70,
        AbonementResourceValue = 71,
        // тип абонемента (SuperAccountAccessor.DeactivateTimable выбирает по нему типы абонементов)
        [StockNameCaption("AbonementType")]
        [SkiCategory(new StockName[] { Abonement, AbonementTypeStock })]
        [Classification]
        [MesaureAttribute.None]
        AbonementTimable = AbonementType,
        /// <summary>
        /// Numbering resumes at 73. No name has 72, because AbonementTimable above reuses 4, so
        /// Enum.IsDefined(typeof(StockName), 72) is false.
        /// </summary>
        AbonementTime = 73,
        AccessEntrance = 74,
        AccessExit = 75,
        AccessType = 76,
        AccountStock = 77,
        Activity = 78,
        ActivityGroup = 79,
        ActivityPlace = 80,
        ActivityType = 81,
        // точка проката (ServicePoint.Convert даёт это имя для ProcatService)
        [StockNameCaption("ProcatService")]
        BRK = ProcatService,
        /// <summary>
        /// No name has 82, because BRK reuses 19.
        /// </summary>
        Badge = 83,
        BankCard = 84,
        BookingService = 85,
        Bracelet = 86,
        // страховка: строка чека со страховкой продаётся построителем транзакций (с личными данными клиента)
        [StockNameCaption("Insurance")]
        [SkiGood]
        [MesaureAttribute.Count]
        Build = Insurance,
        /// <summary>
        /// No name has 87, because Build reuses Insurance (65).
        /// </summary>
        BypassFacility = 88,
        Car = 89,
        CarType = 90,
        // электронная карта клиента, по коду которой её находит турникет, и есть карта
        [StockNameCaption("Card")]
        [SkiGood]
        [MesaureAttribute.Count]
        CardElectronic = Card,
        /// <summary>
        /// No name has 91, because CardElectronic reuses Card (21).
        /// </summary>
        CardExtDataItem = 92,
        CardForAgent = 93,
        CardType = 94,
        CashAccountOperationReason = 95,
        ClientLarge = 96,
        CodeType = 97,
        CommonMuseumGood = 98,
        Contribution = 99,
        CountGoodNominalValue = 100,
        CounterType = 101,
        DTPOperationCategory = 102,
        DetPlace = 103,
        DetType = 104,
        DetainmentFacility = 105,
        DiscType = 106,
        DiscountByPattern = 107,
        /// <summary>
        /// Discounts (108) is a separate number from Discount (29) and has no SkiPayMean, so
        /// IsPay(StockName.Discounts) is false.
        /// </summary>
        Discounts = 108,
        Extdataitem = 109,
        FacilityCategory = 110,
        Form16Data = 111,
        Form16Template = 112,
        Form16TemplateContainer = 113,
        // страховка: под этим именем зарегистрирован её построитель транзакций
        [StockNameCaption("Insurance")]
        [SkiGood]
        [MesaureAttribute.Count]
        Gear = Insurance,
        /// <summary>
        /// Goods (115) is separate from CountGoods (9) and has no SkiGood, so
        /// IsGood(StockName.Goods) is false. No name has 114, because Gear reuses Insurance.
        /// </summary>
        Goods = 115,
        GuestRoute = 116,
        // деньги клиента на счёте (должники и остатки SuperAccountAccessor)
        [StockNameCaption("Money")]
        [SkiPayMean]
        [MesaureAttribute.Count]
        InCash = Money,
        /// <summary>
        /// No name has 117, because InCash reuses Money.
        /// </summary>
        InventoryCategory = 118,
        InventoryMeasureUnitReference = 119,
        LockerFacility = 120,
        [StockNameCaption("Money")]
        [SkiPayMean]
        [MesaureAttribute.Count]
        MoneyBR = Money,
        /// <summary>
        /// No name has 121, because MoneyBR reuses Money.
        /// </summary>
        Monitor = 122,
        MuseumProgram = 123,
        NonCashPaidParking = 124,
        OwnerSeasonService = 125,
        PaidParking = 126,
        PaidZoneClosedTime = 127,
        PaidZoneOpenTime = 128,
        // посещение платной зоны: клиент внутри, пока его количество больше нуля
        [StockNameCaption("PaidZoneVisit")]
        [SkiGood]
        [MesaureAttribute.Count]
        PaidZoneVisitBack = PaidZoneVisit,
        // залог, который клиент вносит при выдаче
        [StockNameCaption("MoneyPledge")]
        [SkiPayMean]
        [MesaureAttribute.Count]
        Pay = MoneyPledge,
        /// <summary>
        /// No name has 129 or 130, because PaidZoneVisitBack and Pay reuse existing numbers.
        /// </summary>
        PaymentCard = 131,
        PledgeType = 132,
        PledgedItem = 133,
        ProcatDataEntity = 134,
        Promotion = 135,
        ReasonType = 136,
        RecallType = 137,
        /// <summary>
        /// Resource3 equals ResourceCount (48), not Resource (47), so it is a good, not a
        /// classification.
        /// </summary>
        [StockNameCaption("ResourceCount")]
        [SkiGood]
        [MesaureAttribute.Count]
        Resource3 = ResourceCount,
        // шкафчик, ключ от которого выдаётся клиенту
        [StockNameCaption("Locker")]
        [SkiGood]
        [MesaureAttribute.Count]
        ResourceCard = Locker,
        /// <summary>
        /// No name has 138 or 139, because Resource3 and ResourceCard reuse existing numbers.
        /// </summary>
        ResourceType = 140,
        Route = 141,
        RouteDiscount = 142,
        Row = 143,
        Season = 144,
        SellerGoodsStock = 145,
        Sign = 146,
        Ski = 147,
        SkiroomGoodsStock = 148,
        Stirrup = 149,
        StockCategory = 150,
        Storage = 151,
        Tariff = 152,
        TariffFacility = 153,
        /// <summary>
        /// Ticket2 is its own number, 154, unrelated to the alias Ticket, which is 6.
        /// </summary>
        Ticket2 = 154,
        TicketCategory = 155,
        TicketNominalValue = 156,
        TicketTax = 157,
        UnpaidOrders = 158,
        UnpaidOrdersCache = 159,
        [StockNameCaption("Card")]
        [SkiGood]
        [MesaureAttribute.Count]
        UnregisteredCard = Card,
        /// <summary>
        /// No name has 160, because UnregisteredCard reuses Card. Electronate_Money (161) is
        /// distinct from Money and has no SkiPayMean, so IsPay returns false for it.
        /// </summary>
        Electronate_Money = 161,
        /// <summary>
        /// Like Electronate_Money, these two carry no attributes, so IsPay returns false for them.
        /// </summary>
        MoneyDepositAccounting = 162,
        MoneyOffBalance = 163,
        /// <summary>
        /// Stock (164) is the highest number. A new member needs an unused number, such as 165,
        /// because reusing one silently makes the new name an alias.
        /// </summary>
        Stock = 164,
    }

    /// <summary>
    /// Client is 0 and Null is 1024, so default(SuperAccountType) is Client, which None, Main,
    /// Person, Passenger, StdClient and Physical also equal, not Null.
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum SuperAccountType
    {
        [Caption(typeof(SuperAccountTypeCaptions), "Client")]
        Client = 0,
        [Caption(typeof(SuperAccountTypeCaptions), "Organization")]
        Organization = 1,
        /// <summary>
        /// The caption keys Null, Client and Organization match the property names of
        /// SuperAccountTypeCaptions. Trash is the only alias of 1024.
        /// </summary>
        [Caption(typeof(SuperAccountTypeCaptions), "Null")]
        Null = 1024,
        [Caption(typeof(SuperAccountTypeCaptions), "Organization")]
        Org = Organization,
        [Caption(typeof(SuperAccountTypeCaptions), "Client")]
        Physical = Client,
        [Caption(typeof(SuperAccountTypeCaptions), "Client")]
        StdClient = Client,
        [Caption(typeof(SuperAccountTypeCaptions), "Client")]
        Main = Client,
        [Caption(typeof(SuperAccountTypeCaptions), "Client")]
        None = Client,
        [Caption(typeof(SuperAccountTypeCaptions), "Client")]
        Person = Client,
        [Caption(typeof(SuperAccountTypeCaptions), "Client")]
        Passenger = Client,
        [Caption(typeof(SuperAccountTypeCaptions), "Null")]
        Trash = Null,
    }

    /// <summary>
    /// Действие операции с терминалом
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum TerminalAction
    {
        /// <summary>
        /// TerminalAction has four distinct numbers, 0 to 3, and no aliases. Incassation is the
        /// default.
        /// </summary>
        [Caption(typeof(TerminalActionCaptions), "Incassation")]
        Incassation = 0,
        [Caption(typeof(TerminalActionCaptions), "Addition")]
        Addition = 1,
        [Caption(typeof(TerminalActionCaptions), "Change")]
        Change = 2,
        [Caption(typeof(TerminalActionCaptions), "Retail")]
        Retail = 3,
    }

    /// <summary>
    /// Устройства терминала
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum TerminalDevice
    {
        /// <summary>
        /// TerminalDevice has four distinct numbers, 0 to 3, and no aliases. BillAccepor is used as
        /// spelled, both as a member and as its caption key.
        /// </summary>
        [Caption(typeof(TerminalDeviceCaptions), "CoinAcceptor")]
        CoinAcceptor = 0,
        [Caption(typeof(TerminalDeviceCaptions), "BillAccepor")]
        BillAccepor = 1,
        [Caption(typeof(TerminalDeviceCaptions), "CoinDispenser")]
        CoinDispenser = 2,
        [Caption(typeof(TerminalDeviceCaptions), "BillDispenser")]
        BillDispenser = 3,
    }

    /// <summary>
    /// Тип временной привязки
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum TimePatternType
    {
        /// <summary>
        /// There are six distinct numbers, 0 to 5. None and ByType alias Endless, so
        /// default(TimePatternType) is Endless.
        /// </summary>
        [Caption(typeof(TimePatternTypeCaptions), "Endless")]
        Endless = 0,
        [Caption(typeof(TimePatternTypeCaptions), "FromSell")]
        FromSell = 1,
        [Caption(typeof(TimePatternTypeCaptions), "FromPass")]
        FromPass = 2,
        [Caption(typeof(TimePatternTypeCaptions), "FixedDateTime")]
        FixedDateTime = 3,
        [Caption(typeof(TimePatternTypeCaptions), "DayFixedTime")]
        DayFixedTime = 4,
        [Caption(typeof(TimePatternTypeCaptions), "FromPassSchedule")]
        FromPassSchedule = 5,
        [Caption(typeof(TimePatternTypeCaptions), "Endless")]
        None = Endless,
        // имена, под которыми шаблоны проверяет ActPeriodTerminator: бессрочный и пять видов срока
        [Caption(typeof(TimePatternTypeCaptions), "Endless")]
        ByType = Endless,
        /// <summary>
        /// TimePatternType.Days is 1 (FromSell), while ActivateTypes.Days is 0, so the same name
        /// has different numbers in the two enums.
        /// </summary>
        [Caption(typeof(TimePatternTypeCaptions), "FromSell")]
        Days = FromSell,
        [Caption(typeof(TimePatternTypeCaptions), "FromPass")]
        ThreeAsOne = FromPass,
        [Caption(typeof(TimePatternTypeCaptions), "FixedDateTime")]
        DotByTime = FixedDateTime,
        [Caption(typeof(TimePatternTypeCaptions), "DayFixedTime")]
        CheckOutTime = DayFixedTime,
        [Caption(typeof(TimePatternTypeCaptions), "FromPassSchedule")]
        Sessional = FromPassSchedule,
    }
}
