-- Create script of the database (DbScripts "create_v001"), PostgreSQL.
-- Identifiers are unquoted, so PostgreSQL folds them to lower case, as the code's own SQL expects; the mapping
-- (stubs/BLToolkit DbManager) writes them unquoted too and quotes only reserved words, which are quoted here the same way.

-- Security (AAASecurity): users and groups, protected objects, permissions, audit journal and settings
CREATE TABLE SecSubject (
    SubjectID   serial       PRIMARY KEY,
    Name        varchar(256) NOT NULL,
    IsEmbedded  boolean      NOT NULL DEFAULT false,
    IsGroup     boolean      NOT NULL DEFAULT false,
    Blocked     boolean      NULL DEFAULT false,
    PwdHash     varchar(64)  NULL,
    CardHash    varchar(256) NULL
);

CREATE TABLE User2Groups (
    UserId      integer      NOT NULL REFERENCES SecSubject (SubjectID),
    GroupId     integer      NOT NULL REFERENCES SecSubject (SubjectID),
    PRIMARY KEY (UserId, GroupId)
);

CREATE TABLE SecObject (
    ObjectID    serial       PRIMARY KEY,
    ObjectKey   varchar(512) NOT NULL,
    Name        varchar(256) NOT NULL,
    "Group"     varchar(256) NULL
);

CREATE TABLE Permission (
    SubjectID   integer      NOT NULL,
    ObjectID    integer      NOT NULL,
    AccessCode  boolean      NOT NULL,
    PRIMARY KEY (SubjectID, ObjectID)
);

CREATE TABLE Event (
    Id          serial       PRIMARY KEY,
    DateTime    timestamp    NOT NULL,
    Type        integer      NOT NULL,
    Importance  integer      NOT NULL,
    UserId      integer      NOT NULL,
    Info        text         NULL
);

CREATE TABLE auditcfg (
    SavedEventTypes        integer NOT NULL DEFAULT 0,
    SavedEventImportances  integer NOT NULL DEFAULT 0
);

-- Configuration and licensing (Belvinix.Common.Misc): the global configuration (one row, the XML of
-- GlobalConfiguration as text) and the key-value store (DK.License.Server.Host names the licence server)
CREATE TABLE GlobalConfig (
    Config      text         NOT NULL
);

CREATE TABLE "Storage" (
    "Key"       varchar(256) PRIMARY KEY,
    "Object"    text         NULL
);

-- Entities of the model (Belvinix.Core.Data.Model): clients (super accounts), their stocks (one table for all stock
-- types, told apart by StockType), categories (one table for all category types), time patterns, schedules and
-- calendars, strict tickets (BSO reels and defects), tariff extensions. Ids of stocks, accounts and categories come from
-- GlobalId (one sequence for all objects).
CREATE TABLE GlobalId (
    Id          serial       PRIMARY KEY,
    StockType   integer      NOT NULL DEFAULT 0
);

CREATE TABLE SuperAccount (
    SuperAccountId      integer      PRIMARY KEY,
    Descr               varchar(256) NULL,
    Type                integer      NULL,
    CanRegister         timestamp    NULL,
    CanPass             timestamp    NULL,
    IsBlocked           boolean      NULL,
    BlockReason         varchar(256) NULL,
    DenyReturn          boolean      NULL,
    Inn                 varchar(256) NULL,
    Address             varchar(256) NULL,
    ExternalId          varchar(256) NULL,
    PersonalInfoId      integer      NULL,
    IsStuff             boolean      NULL,
    RegisterTime        timestamp    NOT NULL DEFAULT CURRENT_TIMESTAMP,
    LastTransactionTime timestamp    NOT NULL DEFAULT CURRENT_TIMESTAMP,
    DiscountCard        boolean      NULL,
    ClientCategoryId    integer      NULL
);

CREATE TABLE AccountStock (
    AccountStockId       integer      PRIMARY KEY,
    StockType            integer      NULL,
    IsActive             boolean      NULL,
    ExternalId           integer      NULL,
    Name                 varchar(256) NULL,
    Code                 varchar(256) NULL,
    CategoryId           integer      NULL,
    SuperAccountId       integer      NULL,
    PassesDone           integer      NULL,
    TillDate             timestamp    NULL,
    Amount               numeric(18,2) NULL,
    IsTimePatternApplied boolean      NULL,
    "Start"              timestamp    NULL,
    "End"                timestamp    NULL,
    ExpectedExitTime     timestamp    NULL,
    TicketSet            varchar(256) NULL,
    TicketNumber         integer      NULL
);

CREATE TABLE Category (
    CategoryId             integer      PRIMARY KEY,
    StockType              integer      NULL,
    Name                   varchar(256) NULL,
    NN                     varchar(256) NULL,
    Pattern                varchar(256) NULL,
    SellAction             integer      NULL,
    CodeEmitType           integer      NULL,
    CodePrefix             varchar(256) NULL,
    CodeLength             integer      NULL,
    OneTime                boolean      NULL,
    DisplayFormat          varchar(256) NULL,
    LinkedCategoryId       integer      NULL,
    CardGenerrateAlgorithm integer      NULL,
    AllwaysGenerate        boolean      NULL,
    TagId                  integer      NULL,
    TimeDelay              real         NULL,
    Passes                 integer      NULL,
    Days                   integer      NULL,
    AllowAutoSell          boolean      NULL,
    ExpectedExitMinutes    numeric(18,2) NULL,
    SeasonTemplateId       integer      NULL,
    TimePatternId          integer      NULL,
    Tag2Id                 integer      NULL,
    IsPercent              boolean      NULL,
    PrepayAmount           integer      NULL,
    RuleId                 integer      NULL
);

CREATE TABLE ClientCategory (
    ClientCategoryId integer      PRIMARY KEY,
    Name             varchar(256) NULL,
    IsAdministrative boolean      NULL,
    ExternalId       varchar(256) NULL
);

CREATE TABLE Tag (
    TagId serial       PRIMARY KEY,
    Name  varchar(256) NULL
);

CREATE TABLE TimePattern (
    TimePatternId        serial       PRIMARY KEY,
    Name                 varchar(256) NULL,
    Type                 integer      NULL,
    FromDate             timestamp    NULL,
    ToDate               timestamp    NULL,
    "From"               integer      NULL,
    "To"                 integer      NULL,
    Duration             integer      NULL,
    DaysToActivate       integer      NULL,
    CanActivateFrom      timestamp    NULL,
    CanActivateTo        timestamp    NULL,
    ActivateType         integer      NULL,
    DayRound             integer      NULL,
    StartAfter           integer      NULL,
    AllowedBeforeOrAfter integer      NULL,
    HoldsEnabled         boolean      NULL,
    MaxHoldDays          integer      NULL,
    MaxHoldsNumber       integer      NULL,
    ScheduleId           integer      NULL
);

CREATE TABLE PersonalInfo (
    PersonalInfoId serial       PRIMARY KEY,
    SuperAccountId integer      NULL,
    LastName       varchar(256) NULL,
    FirstName      varchar(256) NULL,
    SecondName     varchar(256) NULL,
    Birthday       timestamp    NULL,
    Passport       varchar(256) NULL,
    DrivingLicence varchar(256) NULL,
    ArmyPassport   varchar(256) NULL,
    Document       varchar(256) NULL,
    Info           varchar(256) NULL,
    Email          varchar(256) NULL,
    Height         integer      NULL,
    Weight         integer      NULL,
    FeetSize       integer      NULL,
    IsVip          boolean      NULL
);

CREATE TABLE TimableHold (
    TimableHoldId  serial       PRIMARY KEY,
    AccountStockId integer      NULL,
    "From"         timestamp    NULL,
    "To"           timestamp    NULL
);

CREATE TABLE TimingSchedule (
    TimingScheduleId serial       PRIMARY KEY,
    TargetId         integer      NULL,
    TargetType       integer      NULL,
    DayTypeId        integer      NULL,
    TimingIntervalId integer      NULL
);

CREATE TABLE Schedule (
    ScheduleId   serial       PRIMARY KEY,
    Name         varchar(256) NULL,
    ScheduleType integer      NULL
);

CREATE TABLE TimingInterval (
    TimingIntervalId serial       PRIMARY KEY,
    ScheduleId       integer      NULL,
    "Start"          integer      NULL,
    "End"            integer      NULL,
    Step             integer      NULL,
    Delta            integer      NULL
);

CREATE TABLE DayType (
    DayTypeId serial       PRIMARY KEY,
    Name      varchar(256) NULL
);

CREATE TABLE Calendar (
    CalendarId serial       PRIMARY KEY,
    Name       varchar(256) NULL,
    "Start"    timestamp    NULL,
    "End"      timestamp    NULL
);

CREATE TABLE CalendarDay (
    CalendarDayId serial       PRIMARY KEY,
    CalendarId    integer      NULL,
    "Date"        timestamp    NULL,
    DayTypeId     integer      NULL
);

CREATE TABLE StrictTicketReel (
    StrictTicketReelId serial       PRIMARY KEY,
    "Set"              varchar(256) NULL,
    "Start"            integer      NULL,
    Step               integer      NULL,
    "Count"            integer      NULL,
    "Position"         integer      NULL,
    UserId             integer      NULL
);

CREATE TABLE DefectReason (
    DefectReasonId serial       PRIMARY KEY,
    Name           varchar(256) NULL,
    "Action"       integer      NULL,
    Reprint        boolean      NULL
);

CREATE TABLE Defect (
    DefectId       serial       PRIMARY KEY,
    CardCode       varchar(256) NULL,
    NewCardCode    varchar(256) NULL,
    TicketSet      varchar(256) NULL,
    TicketNumber   integer      NULL,
    "Time"         timestamp    NULL,
    UserId         integer      NULL,
    DefectReasonId integer      NULL
);

CREATE TABLE TariffExtension (
    TariffExtensionId       serial       PRIMARY KEY,
    ExtensionType           integer      NULL,
    TariffId                integer      NULL,
    ParentTariffExtensionId integer      NULL,
    Enable                  boolean      NULL,
    Allow                   boolean      NULL,
    Amount                  numeric(18,2) NULL,
    AttendantAmount         numeric(18,2) NULL,
    Overdraft               numeric(18,2) NULL,
    "Min"                   numeric(18,2) NULL,
    "Max"                   numeric(18,2) NULL,
    Coeff                   numeric(18,2) NULL,
    Round                   integer      NULL,
    OrderOfPayments         integer      NULL,
    IsCompletePay           boolean      NULL,
    CanAddBonus             boolean      NULL,
    "Number"                integer      NULL,
    TagId                   integer      NULL,
    DayTypeId               integer      NULL,
    ScheduleId              integer      NULL,
    TimingIntervalId        integer      NULL,
    ClientCategoryId        integer      NULL,
    PlaceTypeId             integer      NULL
);


-- 006 Data.Access
-- Tables, columns, view and functions of the mappings and SQL of 001 and 004-007 (created only where the sections above
-- have not created them), then the functions the data accessors call (stored procedures of SQL Server).

CREATE TABLE IF NOT EXISTS AccountStock (
    AccountStockId               serial PRIMARY KEY,
    ActivityBookingInfoId        integer NULL,
    Amount                       numeric(19,4) NULL,
    CategoryId                   integer NULL,
    Code                         text NULL,
    "End"                        timestamp NULL,
    ExpectedExitTime             timestamp NULL,
    ExternalId                   integer NULL,
    IsActive                     boolean NULL,
    IsTimePatternApplied         boolean NULL,
    KeyOwnerId                   integer NULL,
    LastUse                      timestamp NULL,
    Name                         text NULL,
    "Number"                     integer NULL,
    PassesDone                   integer NULL,
    PreBookedTill                timestamp NULL,
    PreBookedUserId              integer NULL,
    "Start"                      timestamp NULL,
    StockType                    integer NULL,
    SuperAccountId               integer NULL,
    TargetAccountStockId         integer NULL,
    TicketNumber                 integer NULL,
    TicketSet                    text NULL,
    TillDate                     timestamp NULL
);

CREATE TABLE IF NOT EXISTS AccountTag (
    AccountTagId                 serial PRIMARY KEY,
    Amount                       numeric(19,4) NULL,
    OwnerId                      integer NULL,
    TagId                        integer NULL
);

CREATE TABLE IF NOT EXISTS Activity (
    ActivityId                   serial PRIMARY KEY,
    CalendarId                   integer NULL,
    CategoryId                   integer NULL,
    "Depth"                      integer NULL,
    ExtendedData                 text NULL,
    Name                         text NULL,
    OnlineTempleateId            integer NULL,
    ParentId                     integer NULL,
    PlaceReserveTimeLimit        integer NULL,
    ReserveMinutes               integer NULL,
    ReserveTemplateId            integer NULL,
    SellWithoutScheme            boolean NULL
);

CREATE TABLE IF NOT EXISTS ActivityBookingInfo (
    ActivityBookingInfoId        serial PRIMARY KEY,
    ActivityScheduleId           integer NULL,
    BookingStatus                integer NULL,
    PlaceId                      integer NULL,
    PlaceReserveId               integer NULL,
    PreBookedTill                timestamp NULL,
    Quantity                     numeric(19,4) NULL
);

CREATE TABLE IF NOT EXISTS ActivitySchedule (
    ActivityId                   integer NULL,
    ActivityScheduleId           serial PRIMARY KEY,
    DateFrom                     timestamp NULL,
    DateTo                       timestamp NULL,
    IsAllowSplit                 boolean NULL,
    IsLastForBooking             boolean NULL,
    LuftMinutesAfterEnd          integer NULL,
    NextActivityScheduleId       integer NULL,
    PlaceId                      integer NULL,
    ReserveQuantity              integer NULL
);

CREATE TABLE IF NOT EXISTS Agreement (
    AgreementId                  serial PRIMARY KEY,
    AgreementTypeId              integer NULL,
    "Comment"                    text NULL,
    "From"                       timestamp NULL,
    IsActive                     boolean NULL,
    SuperAccountId               integer NULL,
    "To"                         timestamp NULL,
    UserId                       integer NULL
);

CREATE TABLE IF NOT EXISTS AgreementType (
    AgreementTypeId              serial PRIMARY KEY,
    Name                         text NULL,
    TagId                        integer NULL
);

CREATE TABLE IF NOT EXISTS Booking (
    BookingId                    serial PRIMARY KEY,
    CanCross                     boolean NULL,
    DisposeDbManager             boolean NULL,
    "Scope"                      integer NULL,
    TargetId                     integer NULL,
    TargetType                   integer NULL
);

CREATE TABLE IF NOT EXISTS BookingSpan (
    Amount                       numeric(19,4) NULL,
    BookingId                    integer NULL,
    BookingSpanId                serial PRIMARY KEY,
    ClientAccountStockId         integer NULL,
    SpanFrom                     timestamp NULL,
    SpanPaidTo                   timestamp NULL,
    SpanTo                       timestamp NULL
);

CREATE TABLE IF NOT EXISTS BookingSpanTag (
    Amount                       numeric(19,4) NULL,
    BookingSpanId                integer NULL,
    TagId                        integer NULL
);

CREATE TABLE IF NOT EXISTS Calendar (
    CalendarId                   serial PRIMARY KEY,
    "End"                        timestamp NULL,
    Name                         text NULL,
    "Start"                      timestamp NULL
);

CREATE TABLE IF NOT EXISTS CalendarDay (
    CalendarDayId                serial PRIMARY KEY,
    CalendarId                   integer NULL,
    DateTime                     timestamp NULL,
    DayTypeId                    integer NULL
);

CREATE TABLE IF NOT EXISTS Category (
    AccessCode                   integer NULL,
    AllowAutoSell                boolean NULL,
    AllwaysGenerate              boolean NULL,
    CardGenerrateAlgorithm       integer NULL,
    CategoryId                   serial PRIMARY KEY,
    CodeEmitType                 integer NULL,
    CodeLength                   integer NULL,
    CodePrefix                   text NULL,
    Days                         integer NULL,
    DisplayFormat                text NULL,
    ExpectedExitMinutes          real NULL,
    ExtendedData                 text NULL,
    IsPercent                    boolean NULL,
    LinkedCategoryId             integer NULL,
    MaxTimes                     integer NULL,
    MoneyPolitics                integer NULL,
    Name                         text NULL,
    NN                           text NULL,
    OneTime                      boolean NULL,
    Passes                       integer NULL,
    Pattern                      text NULL,
    PayOnRead                    boolean NULL,
    PrepayAmount                 numeric(19,4) NULL,
    ReportWeight                 real NULL,
    RuleId                       integer NULL,
    SeasonTemplateId             integer NULL,
    SellAction                   integer NULL,
    StockType                    integer NULL,
    Tag2Id                       integer NULL,
    TagId                        integer NULL,
    TimeDelay                    real NULL,
    TimePatternId                integer NULL
);

CREATE TABLE IF NOT EXISTS "Check" (
    Beznal                       numeric(19,4) NULL,
    Bonus                        numeric(19,4) NULL,
    BonusToAdd                   numeric(19,4) NULL,
    Card                         text NULL,
    Cassa                        integer NULL,
    CheckId                      serial PRIMARY KEY,
    Chet                         numeric(19,4) NULL,
    Currency                     numeric(19,4) NULL,
    Data                         timestamp NULL,
    Error                        integer NULL,
    ExtendedData                 text NULL,
    KkmId                        integer NULL,
    Nal                          numeric(19,4) NULL,
    Nomer                        integer NULL,
    Smena                        integer NULL,
    Status                       integer NULL,
    Summa                        numeric(19,4) NULL,
    TextError                    text NULL,
    TypeOper                     integer NULL,
    UserId                       integer NULL
);

CREATE TABLE IF NOT EXISTS CheckDetail (
    Beznal                       numeric(19,4) NULL,
    Bonus                        numeric(19,4) NULL,
    BonusToAdd                   numeric(19,4) NULL,
    Card                         text NULL,
    CardCode                     text NULL,
    Cassa                        integer NULL,
    CategoryId                   integer NULL,
    CheckId                      integer NOT NULL,
    Chet                         numeric(19,4) NULL,
    "Count"                      numeric(19,4) NULL,
    Currency                     numeric(19,4) NULL,
    Data                         timestamp NULL,
    Error                        integer NULL,
    ExtendedData                 text NULL,
    GoodsExtendedData            text NULL,
    Id                           integer NOT NULL,
    IsdebtClose                  boolean NULL,
    KkmId                        integer NULL,
    KkmName                      text NULL,
    MasterTransactionId          integer NULL,
    Nal                          numeric(19,4) NULL,
    Name                         text NULL,
    Nomer                        integer NULL,
    Price                        numeric(19,4) NULL,
    ReturnCheckdetailId          integer NULL,
    Smena                        integer NULL,
    Status                       integer NULL,
    Summa                        numeric(19,4) NULL,
    TextError                    text NULL,
    TypeGood                     integer NULL,
    TypeOper                     integer NULL,
    UserId                       integer NULL,
    UserLogin                    text NULL,
    PRIMARY KEY (Id, CheckId)
);

CREATE TABLE IF NOT EXISTS CheckPayType (
    CheckPayTypeId               serial PRIMARY KEY,
    IsFiscal                     boolean NULL,
    IsSystem                     boolean NULL,
    Name                         text NULL,
    NoReturn                     boolean NULL,
    PrinterCode                  integer NULL,
    ProcessingName               text NULL,
    ProcessingType               integer NULL
);

CREATE TABLE IF NOT EXISTS ClientCategory (
    AccessCode                   integer NULL,
    ClientCategoryId             serial PRIMARY KEY,
    ExternalId                   text NULL,
    IsAdministrative             boolean NULL,
    Name                         text NULL
);

CREATE TABLE IF NOT EXISTS CommunicationBase (
    Id                           serial PRIMARY KEY,
    Name                         text NULL,
    RootId                       integer NULL
);

CREATE TABLE IF NOT EXISTS CommunicationPort (
    CommunicationPortId          serial PRIMARY KEY,
    ComputerId                   integer NULL,
    Ip                           text NULL,
    IpPort                       integer NULL,
    "Number"                     integer NULL,
    Speed                        integer NULL,
    Type                         integer NULL
);

CREATE TABLE IF NOT EXISTS Computer (
    ComputerId                   serial PRIMARY KEY,
    MonitoringPort               integer NULL,
    Name                         text NULL
);

CREATE TABLE IF NOT EXISTS Controller (
    Code                         integer NULL,
    CommunicationPortId          integer NULL,
    ControllerId                 serial PRIMARY KEY,
    IndicationMask               integer NULL,
    IsActive                     boolean NULL,
    Name                         text NULL,
    Type                         integer NULL
);

CREATE TABLE IF NOT EXISTS DayType (
    DayTypeId                    serial PRIMARY KEY,
    Name                         text NULL
);

CREATE TABLE IF NOT EXISTS Defect (
    CardCode                     text NULL,
    DefectId                     serial PRIMARY KEY,
    DefectReasonId               integer NULL,
    NewCardCode                  text NULL,
    TicketNumber                 integer NULL,
    TicketSet                    text NULL,
    "Time"                       timestamp NULL,
    UserId                       integer NULL
);

CREATE TABLE IF NOT EXISTS DefectReason (
    "Action"                     integer NULL,
    DefectReasonId               serial PRIMARY KEY,
    Name                         text NULL,
    Reprint                      boolean NULL
);

CREATE TABLE IF NOT EXISTS ExternalSeller (
    Address                      text NULL,
    ExtendedData                 text NULL,
    ExternalSellerId             serial PRIMARY KEY,
    Name                         text NULL
);

CREATE TABLE IF NOT EXISTS ExternalSellerPool (
    AcceptTime                   timestamp NULL,
    "Comment"                    text NULL,
    Data                         text NULL,
    Direction                    integer NULL,
    ExtendedData                 text NULL,
    ExternalSellerId             integer NULL,
    ExternalSellerPoolId         serial PRIMARY KEY,
    Report                       text NULL
);

CREATE TABLE IF NOT EXISTS Geography (
    GeographyId                  serial PRIMARY KEY,
    Name                         text NULL
);

CREATE TABLE IF NOT EXISTS HardwareEvent (
    Card                         text NULL,
    "Comment"                    text NULL,
    ControllerId                 integer NULL,
    EventType                    integer NULL,
    RawData                      bytea NULL,
    ReaderId                     integer NULL,
    ServerName                   text NULL,
    "Time"                       timestamp NULL,
    UserId                       integer NULL,
    WorkstationName              text NULL
);

CREATE TABLE IF NOT EXISTS HotKey (
    Amount                       numeric(19,4) NULL,
    Caption                      text NULL,
    Color1                       integer NULL,
    Color2                       integer NULL,
    Gradient                     integer NULL,
    HotKeyExtendedData           text NULL,
    HotKeyId                     serial PRIMARY KEY,
    "Order"                      integer NULL,
    ServicepointId               integer NULL,
    Shortcut                     integer NULL,
    StockId                      integer NULL,
    StockTypeId                  integer NULL
);

CREATE TABLE IF NOT EXISTS Inventory (
    AccountStockId               serial PRIMARY KEY,
    Amount                       numeric(19,4) NULL,
    CategoryId                   integer NULL,
    Code                         text NULL,
    ExternalId                   integer NULL,
    InventorizationNumber        bigint NULL,
    IsActive                     boolean NULL,
    LastUse                      timestamp NULL,
    Manufacter                   text NULL,
    Model                        text NULL,
    Name                         text NULL,
    Price                        numeric(19,4) NULL,
    "Size"                       text NULL,
    StockType                    integer NULL,
    SuperAccountId               integer NULL
);

CREATE TABLE IF NOT EXISTS InventoryReservation (
    Amount                       numeric(19,4) NULL,
    Category                     text NULL,
    DisplayName                  text NULL,
    HasBeenRedeemed              boolean NULL,
    InventoryReservationId       serial PRIMARY KEY,
    IsGroup                      boolean NULL,
    ReservationOrderId           integer NULL,
    "Size"                       text NULL,
    TargetStockId                integer NULL
);

CREATE TABLE IF NOT EXISTS InventoryReservationLimit (
    DisplayName                  text NULL,
    InventoryReservationLimitId  serial PRIMARY KEY,
    ProcatCategoryId             integer NULL,
    RemainingAmount              numeric(19,4) NULL,
    "Size"                       text NULL
);

CREATE TABLE IF NOT EXISTS Kkm (
    Active                       boolean NULL,
    Config                       text NULL,
    KassaSostId                  integer NULL,
    KkmId                        serial PRIMARY KEY,
    Model                        text NULL,
    Name                         text NULL,
    PosNumber                    integer NULL,
    RegistrationNumber           text NULL,
    SuperAccountId               integer NULL,
    VendorNumber                 text NULL
);

CREATE TABLE IF NOT EXISTS Kursovka (
    "End"                        timestamp NULL,
    KursovkaId                   serial PRIMARY KEY,
    "Number"                     integer NULL,
    Series                       text NULL,
    "Start"                      timestamp NULL,
    SuperAccountId               integer NULL
);

CREATE TABLE IF NOT EXISTS KursovkaDetail (
    AccountStockId               integer NULL,
    Cost                         numeric(19,4) NULL,
    KursovkaDetailId             serial PRIMARY KEY,
    KursovkaId                   integer NULL,
    ReturnCost                   numeric(19,4) NULL,
    ReturnServicePointId         integer NULL,
    ReturnTime                   timestamp NULL,
    SellServicePointId           integer NULL
);

CREATE TABLE IF NOT EXISTS LeaseOrder (
    LeaseOrderId                 serial PRIMARY KEY,
    SuperAccountId               integer NULL
);

CREATE TABLE IF NOT EXISTS LookupInterface (
    ExtendedData                 text NULL,
    IsFolder                     boolean NULL,
    LookupInterfaceId            serial PRIMARY KEY,
    LookupLink                   integer NULL,
    LookupType                   integer NULL,
    ParentId                     integer NULL,
    ViewString                   text NULL
);

CREATE TABLE IF NOT EXISTS MasterTransaction (
    CheckDetailId                integer NULL,
    ExternalId                   text NULL,
    GeographyId                  integer NULL,
    IsOffline                    boolean NULL,
    Machine                      text NULL,
    MasterTransactionId          serial PRIMARY KEY,
    SecSubjectId                 integer NULL,
    ServerTime                   timestamp NULL,
    ServicePointId               integer NULL,
    SuperAccountFrom             integer NULL,
    SuperAccountTo               integer NULL,
    TransTime                    timestamp NULL,
    UserId                       text NULL
);

CREATE TABLE IF NOT EXISTS MoneyPledgeDetail (
    Amount                       numeric(19,4) NULL,
    MoneyPledgeDetailId          serial PRIMARY KEY,
    OwnerId                      integer NULL,
    ReturnTime                   timestamp NULL,
    TakeTime                     timestamp NULL,
    TargetAccountStockId         integer NULL
);

CREATE TABLE IF NOT EXISTS "Number" (
    "Number"                     integer NULL
);

-- The cells of the stored pledges (StoredPledgeController: 1 to 9999)
INSERT INTO "Number" ("Number") SELECT generate_series(1, 9999);

CREATE TABLE IF NOT EXISTS PacketDetail (
    AccountStockId               integer NULL,
    Amount                       numeric(19,4) NULL,
    PacketDetailId               serial PRIMARY KEY,
    PacketId                     integer NULL
);

CREATE TABLE IF NOT EXISTS PersonalInfo (
    ArmyPassport                 text NULL,
    Birthday                     timestamp NULL,
    Document                     text NULL,
    DrivingLicence               text NULL,
    Email                        text NULL,
    FeetSize                     integer NULL,
    FirstName                    text NULL,
    Height                       integer NULL,
    Info                         text NULL,
    IsVip                        boolean NULL,
    LastName                     text NULL,
    Passport                     text NULL,
    PersonalInfoId               serial PRIMARY KEY,
    SecondName                   text NULL,
    SuperAccountId               integer NULL,
    Weight                       integer NULL
);

CREATE TABLE IF NOT EXISTS Place (
    AllowIntersectSchedules      boolean NULL,
    "Depth"                      integer NULL,
    Name                         text NULL,
    ParentId                     integer NULL,
    PlaceId                      serial PRIMARY KEY,
    PlaceTypeId                  integer NULL,
    Quantity                     integer NULL
);

CREATE TABLE IF NOT EXISTS PlaceReserve (
    Description                  text NULL,
    Email                        text NULL,
    ExplicitExpirationTime       timestamp NULL,
    ExternalSellerId             integer NULL,
    IsActive                     boolean NULL,
    Phone                        text NULL,
    PlaceReserveId               serial PRIMARY KEY,
    ReserveTime                  timestamp NULL
);

CREATE TABLE IF NOT EXISTS PlaceScheme (
    IdLabel                      text NULL,
    Layer                        integer NULL,
    ParentPlaceSchemeId          integer NULL,
    PlaceId                      integer NULL,
    PlaceSchemeId                serial PRIMARY KEY,
    SchemeObjectType             integer NULL,
    Value                        text NULL
);

CREATE TABLE IF NOT EXISTS Placetype (
    BookedColor                  integer NULL,
    FreeColor                    integer NULL,
    Name                         text NULL,
    NameForWeb                   text NULL,
    PlaceTypeId                  serial PRIMARY KEY,
    ReservedColor                integer NULL,
    ReservedCurrentColor         integer NULL,
    SelectedColor                integer NULL,
    SelectedCurrentColor         integer NULL
);

CREATE TABLE IF NOT EXISTS Reader (
    CloseClientAccount           boolean NULL,
    Code                         integer NULL,
    CodeConvert                  integer NULL,
    ControllerId                 integer NULL,
    DenyWithDebt                 boolean NULL,
    DenyWithInventory            boolean NULL,
    DenyWithoutStoredPledge      boolean NULL,
    DirectionCode                integer NULL,
    Entry                        integer NULL,
    ExtendedData                 text NULL,
    FacilityId                   integer NULL,
    GeographyId                  integer NULL,
    ReaderId                     serial PRIMARY KEY,
    Regime                       integer NULL,
    TimeDelay                    real NULL,
    Use                          integer NULL
);

CREATE TABLE IF NOT EXISTS ReservationOrder (
    Code                         text NULL,
    DateFrom                     timestamp NULL,
    DateTo                       timestamp NULL,
    RegistrationDate             timestamp NULL,
    ReservationOrderId           serial PRIMARY KEY,
    StoragePlaceNumber           integer NULL,
    SuperAccountId               integer NULL
);

CREATE TABLE IF NOT EXISTS "Rule" (
    Name                         text NULL,
    RuleId                       serial PRIMARY KEY,
    RuleRaw                      text NULL
);

CREATE TABLE IF NOT EXISTS Schedule (
    Name                         text NULL,
    ScheduleId                   serial PRIMARY KEY,
    ScheduleType                 integer NULL
);

CREATE TABLE IF NOT EXISTS SeasonTemplate (
    Description                  text NULL,
    Name                         text NULL,
    SeasonTemplateId             serial PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS ServicePoint (
    Code                         text NULL,
    IsInternal                   boolean NULL,
    Name                         text NULL,
    ServicePointId               serial PRIMARY KEY,
    SuperAccountId               integer NULL,
    Type                         integer NULL
);

CREATE TABLE IF NOT EXISTS ServicePointInfo (
    ServicePointId               integer NULL,
    ServicePointType             integer NULL,
    StockInfoId                  integer NULL
);

CREATE TABLE IF NOT EXISTS ShablonsCardPrinter (
    Id                           serial PRIMARY KEY,
    Name                         text NULL,
    ShablonType                  integer NULL
);

CREATE TABLE IF NOT EXISTS SostKassa (
    BeznalIn                     numeric(19,4) NULL,
    BeznalOut                    numeric(19,4) NULL,
    ComputerName                 text NULL,
    Id                           serial PRIMARY KEY,
    NalIn                        numeric(19,4) NULL,
    NalOut                       numeric(19,4) NULL,
    Name                         text NULL,
    Ncheck                       integer NULL,
    Smena                        integer NULL,
    Vines                        numeric(19,4) NULL,
    Vnes                         numeric(19,4) NULL
);

CREATE TABLE IF NOT EXISTS StoredPledge (
    CellNumber                   integer NULL,
    GetTime                      timestamp NULL,
    GetUserId                    integer NULL,
    IsActive                     boolean NULL,
    ReturnTime                   timestamp NULL,
    ReturnUserId                 integer NULL,
    StoredPledgeId               serial PRIMARY KEY,
    SuperAccountId               integer NULL
);

CREATE TABLE IF NOT EXISTS StrictTicketReel (
    "Count"                      integer NULL,
    "Position"                   integer NULL,
    "Set"                        text NULL,
    "Start"                      integer NULL,
    Step                         integer NULL,
    StrictTicketReelId           serial PRIMARY KEY,
    UserId                       integer NULL
);

CREATE TABLE IF NOT EXISTS SuperAccount (
    Address                      text NULL,
    BlockReason                  text NULL,
    CanPass                      timestamp NULL,
    CanRegister                  timestamp NULL,
    ClientCategoryId             integer NULL,
    DenyReturn                   boolean NULL,
    Descr                        text NULL,
    DiscountCard                 boolean NULL,
    ExternalId                   text NULL,
    Inn                          text NULL,
    IsBlocked                    boolean NULL,
    IsStuff                      boolean NULL,
    LastTransactionTime          timestamp NULL,
    PersonalInfoId               integer NULL,
    RegisterTime                 timestamp NULL,
    SuperAccountId               serial PRIMARY KEY,
    Type                         integer NULL
);

CREATE TABLE IF NOT EXISTS SuperAccountRelationType (
    ParentName                   text NULL,
    ParentTagId                  integer NULL,
    ParentTagInheritance         integer NULL,
    SlaveName                    text NULL,
    SlaveTagId                   integer NULL,
    SuperAccountRelationTypeId   serial PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS SuperAccountTimeStop (
    CategoryId                   integer NULL,
    "From"                       timestamp NULL,
    FromReaderId                 integer NULL,
    "Scope"                      integer NULL,
    SuperAccountId               integer NULL,
    SuperAccountTimeStopId       serial PRIMARY KEY,
    TargetType                   integer NULL,
    "To"                         timestamp NULL,
    ToReaderId                   integer NULL
);

CREATE TABLE IF NOT EXISTS Tag (
    Name                         text NULL,
    TagId                        serial PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS Tariff (
    Dependence                   integer NULL,
    PayByBooking                 integer NULL,
    PayRightId                   integer NULL,
    PayRightType                 integer NULL,
    TargetGoodId                 integer NULL,
    TargetGoodType               integer NULL,
    TariffId                     serial PRIMARY KEY,
    TimingScheduleTime           integer NULL
);

CREATE TABLE IF NOT EXISTS TariffExtension (
    Allow                        boolean NULL,
    Amount                       numeric(19,4) NULL,
    AttendantAmount              numeric(19,4) NULL,
    CanAddBonus                  boolean NULL,
    ClientCategoryId             integer NULL,
    Coeff                        numeric(19,4) NULL,
    DayTypeId                    integer NULL,
    Enable                       boolean NULL,
    ExtensionType                integer NULL,
    IsCompletePay                boolean NULL,
    "Max"                        numeric(19,4) NULL,
    "Min"                        numeric(19,4) NULL,
    "Number"                     integer NULL,
    OrderOfPayments              integer NULL,
    Overdraft                    numeric(19,4) NULL,
    ParentTariffExtensionId      integer NULL,
    PlaceTypeId                  integer NULL,
    Round                        integer NULL,
    ScheduleId                   integer NULL,
    TagId                        integer NULL,
    TariffExtensionId            serial PRIMARY KEY,
    TariffId                     integer NULL,
    TimingIntervalId             integer NULL
);

CREATE TABLE IF NOT EXISTS TimableHold (
    AccountStockId               integer NULL,
    "From"                       timestamp NULL,
    TimableHoldId                serial PRIMARY KEY,
    "To"                         timestamp NULL
);

CREATE TABLE IF NOT EXISTS TimePattern (
    ActivateType                 integer NULL,
    AllowedBeforeOrAfter         integer NULL,
    CanActivateFrom              timestamp NULL,
    CanActivateTo                timestamp NULL,
    DayRound                     integer NULL,
    DaysToActivate               integer NULL,
    Duration                     integer NULL,
    "From"                       integer NULL,
    FromDate                     timestamp NULL,
    HoldsEnabled                 boolean NULL,
    MaxHoldDays                  integer NULL,
    MaxHoldsNumber               integer NULL,
    Name                         text NULL,
    "Options"                    text NULL,
    ScheduleId                   integer NULL,
    StartAfter                   integer NULL,
    TimePatternId                serial PRIMARY KEY,
    "To"                         integer NULL,
    ToDate                       timestamp NULL,
    Type                         integer NULL
);

CREATE TABLE IF NOT EXISTS TimingInterval (
    Delta                        integer NULL,
    "End"                        integer NULL,
    ScheduleId                   integer NULL,
    "Start"                      integer NULL,
    Step                         integer NULL,
    TimingIntervalId             serial PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS TimingSchedule (
    Data                         text NULL,
    DayTypeId                    integer NULL,
    TargetId                     integer NULL,
    TargetType                   integer NULL,
    TimingIntervalId             integer NULL,
    TimingScheduleId             serial PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS TransactionDetail (
    Amount                       numeric(19,4) NULL,
    MasterTransactionId          integer NULL,
    StockInfoIdFrom              integer NULL,
    StockInfoIdTo                integer NULL,
    SuperAccountIdFrom           integer NULL,
    SuperAccountIdTo             integer NULL,
    TransactionDetailId          serial PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS TransactionProcessingRule (
    Body                         text NULL,
    "From"                       timestamp NULL,
    IsActive                     boolean NULL,
    Name                         text NULL,
    "To"                         timestamp NULL,
    TransactionProcessingRuleId  serial PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS TransactionProcessingRuleLog (
    MasterTransactionId          integer NULL,
    SuperAccountId               integer NULL,
    "Time"                       timestamp NULL,
    TransactionProcessingRuleId  integer NULL
);

CREATE TABLE IF NOT EXISTS UserExtension (
    CashDeskId                   integer NULL,
    UserExtensionId              serial PRIMARY KEY
);

ALTER TABLE AccountStock
    ADD COLUMN IF NOT EXISTS ActivityBookingInfoId integer NULL,
    ADD COLUMN IF NOT EXISTS Amount numeric(19,4) NULL,
    ADD COLUMN IF NOT EXISTS CategoryId integer NULL,
    ADD COLUMN IF NOT EXISTS Code text NULL,
    ADD COLUMN IF NOT EXISTS "End" timestamp NULL,
    ADD COLUMN IF NOT EXISTS ExpectedExitTime timestamp NULL,
    ADD COLUMN IF NOT EXISTS ExternalId integer NULL,
    ADD COLUMN IF NOT EXISTS IsActive boolean NULL,
    ADD COLUMN IF NOT EXISTS IsTimePatternApplied boolean NULL,
    ADD COLUMN IF NOT EXISTS KeyOwnerId integer NULL,
    ADD COLUMN IF NOT EXISTS LastUse timestamp NULL,
    ADD COLUMN IF NOT EXISTS Name text NULL,
    ADD COLUMN IF NOT EXISTS "Number" integer NULL,
    ADD COLUMN IF NOT EXISTS PassesDone integer NULL,
    ADD COLUMN IF NOT EXISTS PreBookedTill timestamp NULL,
    ADD COLUMN IF NOT EXISTS PreBookedUserId integer NULL,
    ADD COLUMN IF NOT EXISTS "Start" timestamp NULL,
    ADD COLUMN IF NOT EXISTS StockType integer NULL,
    ADD COLUMN IF NOT EXISTS SuperAccountId integer NULL,
    ADD COLUMN IF NOT EXISTS TargetAccountStockId integer NULL,
    ADD COLUMN IF NOT EXISTS TicketNumber integer NULL,
    ADD COLUMN IF NOT EXISTS TicketSet text NULL,
    ADD COLUMN IF NOT EXISTS TillDate timestamp NULL;

ALTER TABLE Calendar
    ADD COLUMN IF NOT EXISTS "End" timestamp NULL,
    ADD COLUMN IF NOT EXISTS Name text NULL,
    ADD COLUMN IF NOT EXISTS "Start" timestamp NULL;

ALTER TABLE CalendarDay
    ADD COLUMN IF NOT EXISTS CalendarId integer NULL,
    ADD COLUMN IF NOT EXISTS DateTime timestamp NULL,
    ADD COLUMN IF NOT EXISTS DayTypeId integer NULL;

ALTER TABLE Category
    ADD COLUMN IF NOT EXISTS AccessCode integer NULL,
    ADD COLUMN IF NOT EXISTS AllowAutoSell boolean NULL,
    ADD COLUMN IF NOT EXISTS AllwaysGenerate boolean NULL,
    ADD COLUMN IF NOT EXISTS CardGenerrateAlgorithm integer NULL,
    ADD COLUMN IF NOT EXISTS CodeEmitType integer NULL,
    ADD COLUMN IF NOT EXISTS CodeLength integer NULL,
    ADD COLUMN IF NOT EXISTS CodePrefix text NULL,
    ADD COLUMN IF NOT EXISTS Days integer NULL,
    ADD COLUMN IF NOT EXISTS DisplayFormat text NULL,
    ADD COLUMN IF NOT EXISTS ExpectedExitMinutes real NULL,
    ADD COLUMN IF NOT EXISTS ExtendedData text NULL,
    ADD COLUMN IF NOT EXISTS IsPercent boolean NULL,
    ADD COLUMN IF NOT EXISTS LinkedCategoryId integer NULL,
    ADD COLUMN IF NOT EXISTS MaxTimes integer NULL,
    ADD COLUMN IF NOT EXISTS MoneyPolitics integer NULL,
    ADD COLUMN IF NOT EXISTS Name text NULL,
    ADD COLUMN IF NOT EXISTS NN text NULL,
    ADD COLUMN IF NOT EXISTS OneTime boolean NULL,
    ADD COLUMN IF NOT EXISTS Passes integer NULL,
    ADD COLUMN IF NOT EXISTS Pattern text NULL,
    ADD COLUMN IF NOT EXISTS PayOnRead boolean NULL,
    ADD COLUMN IF NOT EXISTS PrepayAmount numeric(19,4) NULL,
    ADD COLUMN IF NOT EXISTS ReportWeight real NULL,
    ADD COLUMN IF NOT EXISTS RuleId integer NULL,
    ADD COLUMN IF NOT EXISTS SeasonTemplateId integer NULL,
    ADD COLUMN IF NOT EXISTS SellAction integer NULL,
    ADD COLUMN IF NOT EXISTS StockType integer NULL,
    ADD COLUMN IF NOT EXISTS Tag2Id integer NULL,
    ADD COLUMN IF NOT EXISTS TagId integer NULL,
    ADD COLUMN IF NOT EXISTS TimeDelay real NULL,
    ADD COLUMN IF NOT EXISTS TimePatternId integer NULL;

ALTER TABLE ClientCategory
    ADD COLUMN IF NOT EXISTS AccessCode integer NULL,
    ADD COLUMN IF NOT EXISTS ExternalId text NULL,
    ADD COLUMN IF NOT EXISTS IsAdministrative boolean NULL,
    ADD COLUMN IF NOT EXISTS Name text NULL;

ALTER TABLE DayType
    ADD COLUMN IF NOT EXISTS Name text NULL;

ALTER TABLE Defect
    ADD COLUMN IF NOT EXISTS CardCode text NULL,
    ADD COLUMN IF NOT EXISTS DefectReasonId integer NULL,
    ADD COLUMN IF NOT EXISTS NewCardCode text NULL,
    ADD COLUMN IF NOT EXISTS TicketNumber integer NULL,
    ADD COLUMN IF NOT EXISTS TicketSet text NULL,
    ADD COLUMN IF NOT EXISTS "Time" timestamp NULL,
    ADD COLUMN IF NOT EXISTS UserId integer NULL;

ALTER TABLE DefectReason
    ADD COLUMN IF NOT EXISTS "Action" integer NULL,
    ADD COLUMN IF NOT EXISTS Name text NULL,
    ADD COLUMN IF NOT EXISTS Reprint boolean NULL;

ALTER TABLE PersonalInfo
    ADD COLUMN IF NOT EXISTS ArmyPassport text NULL,
    ADD COLUMN IF NOT EXISTS Birthday timestamp NULL,
    ADD COLUMN IF NOT EXISTS Document text NULL,
    ADD COLUMN IF NOT EXISTS DrivingLicence text NULL,
    ADD COLUMN IF NOT EXISTS Email text NULL,
    ADD COLUMN IF NOT EXISTS FeetSize integer NULL,
    ADD COLUMN IF NOT EXISTS FirstName text NULL,
    ADD COLUMN IF NOT EXISTS Height integer NULL,
    ADD COLUMN IF NOT EXISTS Info text NULL,
    ADD COLUMN IF NOT EXISTS IsVip boolean NULL,
    ADD COLUMN IF NOT EXISTS LastName text NULL,
    ADD COLUMN IF NOT EXISTS Passport text NULL,
    ADD COLUMN IF NOT EXISTS SecondName text NULL,
    ADD COLUMN IF NOT EXISTS SuperAccountId integer NULL,
    ADD COLUMN IF NOT EXISTS Weight integer NULL;

ALTER TABLE Schedule
    ADD COLUMN IF NOT EXISTS Name text NULL,
    ADD COLUMN IF NOT EXISTS ScheduleType integer NULL;

ALTER TABLE StrictTicketReel
    ADD COLUMN IF NOT EXISTS "Count" integer NULL,
    ADD COLUMN IF NOT EXISTS "Position" integer NULL,
    ADD COLUMN IF NOT EXISTS "Set" text NULL,
    ADD COLUMN IF NOT EXISTS "Start" integer NULL,
    ADD COLUMN IF NOT EXISTS Step integer NULL,
    ADD COLUMN IF NOT EXISTS UserId integer NULL;

ALTER TABLE SuperAccount
    ADD COLUMN IF NOT EXISTS Address text NULL,
    ADD COLUMN IF NOT EXISTS BlockReason text NULL,
    ADD COLUMN IF NOT EXISTS CanPass timestamp NULL,
    ADD COLUMN IF NOT EXISTS CanRegister timestamp NULL,
    ADD COLUMN IF NOT EXISTS ClientCategoryId integer NULL,
    ADD COLUMN IF NOT EXISTS DenyReturn boolean NULL,
    ADD COLUMN IF NOT EXISTS Descr text NULL,
    ADD COLUMN IF NOT EXISTS DiscountCard boolean NULL,
    ADD COLUMN IF NOT EXISTS ExternalId text NULL,
    ADD COLUMN IF NOT EXISTS Inn text NULL,
    ADD COLUMN IF NOT EXISTS IsBlocked boolean NULL,
    ADD COLUMN IF NOT EXISTS IsStuff boolean NULL,
    ADD COLUMN IF NOT EXISTS LastTransactionTime timestamp NULL,
    ADD COLUMN IF NOT EXISTS PersonalInfoId integer NULL,
    ADD COLUMN IF NOT EXISTS RegisterTime timestamp NULL,
    ADD COLUMN IF NOT EXISTS Type integer NULL;

ALTER TABLE Tag
    ADD COLUMN IF NOT EXISTS Name text NULL;

ALTER TABLE TariffExtension
    ADD COLUMN IF NOT EXISTS Allow boolean NULL,
    ADD COLUMN IF NOT EXISTS Amount numeric(19,4) NULL,
    ADD COLUMN IF NOT EXISTS AttendantAmount numeric(19,4) NULL,
    ADD COLUMN IF NOT EXISTS CanAddBonus boolean NULL,
    ADD COLUMN IF NOT EXISTS ClientCategoryId integer NULL,
    ADD COLUMN IF NOT EXISTS Coeff numeric(19,4) NULL,
    ADD COLUMN IF NOT EXISTS DayTypeId integer NULL,
    ADD COLUMN IF NOT EXISTS Enable boolean NULL,
    ADD COLUMN IF NOT EXISTS ExtensionType integer NULL,
    ADD COLUMN IF NOT EXISTS IsCompletePay boolean NULL,
    ADD COLUMN IF NOT EXISTS "Max" numeric(19,4) NULL,
    ADD COLUMN IF NOT EXISTS "Min" numeric(19,4) NULL,
    ADD COLUMN IF NOT EXISTS "Number" integer NULL,
    ADD COLUMN IF NOT EXISTS OrderOfPayments integer NULL,
    ADD COLUMN IF NOT EXISTS Overdraft numeric(19,4) NULL,
    ADD COLUMN IF NOT EXISTS ParentTariffExtensionId integer NULL,
    ADD COLUMN IF NOT EXISTS PlaceTypeId integer NULL,
    ADD COLUMN IF NOT EXISTS Round integer NULL,
    ADD COLUMN IF NOT EXISTS ScheduleId integer NULL,
    ADD COLUMN IF NOT EXISTS TagId integer NULL,
    ADD COLUMN IF NOT EXISTS TariffId integer NULL,
    ADD COLUMN IF NOT EXISTS TimingIntervalId integer NULL;

ALTER TABLE TimableHold
    ADD COLUMN IF NOT EXISTS AccountStockId integer NULL,
    ADD COLUMN IF NOT EXISTS "From" timestamp NULL,
    ADD COLUMN IF NOT EXISTS "To" timestamp NULL;

ALTER TABLE TimePattern
    ADD COLUMN IF NOT EXISTS ActivateType integer NULL,
    ADD COLUMN IF NOT EXISTS AllowedBeforeOrAfter integer NULL,
    ADD COLUMN IF NOT EXISTS CanActivateFrom timestamp NULL,
    ADD COLUMN IF NOT EXISTS CanActivateTo timestamp NULL,
    ADD COLUMN IF NOT EXISTS DayRound integer NULL,
    ADD COLUMN IF NOT EXISTS DaysToActivate integer NULL,
    ADD COLUMN IF NOT EXISTS Duration integer NULL,
    ADD COLUMN IF NOT EXISTS "From" integer NULL,
    ADD COLUMN IF NOT EXISTS FromDate timestamp NULL,
    ADD COLUMN IF NOT EXISTS HoldsEnabled boolean NULL,
    ADD COLUMN IF NOT EXISTS MaxHoldDays integer NULL,
    ADD COLUMN IF NOT EXISTS MaxHoldsNumber integer NULL,
    ADD COLUMN IF NOT EXISTS Name text NULL,
    ADD COLUMN IF NOT EXISTS "Options" text NULL,
    ADD COLUMN IF NOT EXISTS ScheduleId integer NULL,
    ADD COLUMN IF NOT EXISTS StartAfter integer NULL,
    ADD COLUMN IF NOT EXISTS "To" integer NULL,
    ADD COLUMN IF NOT EXISTS ToDate timestamp NULL,
    ADD COLUMN IF NOT EXISTS Type integer NULL;

ALTER TABLE TimingInterval
    ADD COLUMN IF NOT EXISTS Delta integer NULL,
    ADD COLUMN IF NOT EXISTS "End" integer NULL,
    ADD COLUMN IF NOT EXISTS ScheduleId integer NULL,
    ADD COLUMN IF NOT EXISTS "Start" integer NULL,
    ADD COLUMN IF NOT EXISTS Step integer NULL;

ALTER TABLE TimingSchedule
    ADD COLUMN IF NOT EXISTS Data text NULL,
    ADD COLUMN IF NOT EXISTS DayTypeId integer NULL,
    ADD COLUMN IF NOT EXISTS TargetId integer NULL,
    ADD COLUMN IF NOT EXISTS TargetType integer NULL,
    ADD COLUMN IF NOT EXISTS TimingIntervalId integer NULL;

CREATE TABLE IF NOT EXISTS GlobalId (
    Id                           serial PRIMARY KEY,
    StockType                    integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS OrderDetail (
    OrderDetailId                serial PRIMARY KEY,
    OrderId                      integer NULL,
    InventoryId                  integer NULL,
    GiveOutTime                  timestamp NULL,
    ReturnTime                   timestamp NULL,
    Cost                         numeric(19,4) NULL
);

CREATE TABLE IF NOT EXISTS CheckPay (
    CheckId                      integer NOT NULL,
    CheckPayTypeId               integer NOT NULL,
    Amount                       numeric(19,4) NULL,
    ExtendedData                 text NULL,
    ReferenceNo                  text NULL,
    PayerClientId                integer NULL
);

-- Cross transactions (ReturnHelper): each payment detail paired with the other details of its master transaction
CREATE VIEW v_CrossTransactions AS
SELECT pay.TransactionDetailId,
       pay.MasterTransactionId,
       pay.Amount,
       mt.TransTime,
       pay.StockInfoIdFrom,
       pay.StockInfoIdTo,
       sf.StockType                 AS StockTypeFrom,
       other.StockInfoIdFrom        AS CrossStockInfoIdFrom,
       other.StockInfoIdTo          AS CrossStockInfoIdTo
FROM TransactionDetail pay
JOIN MasterTransaction mt ON mt.MasterTransactionId = pay.MasterTransactionId
JOIN TransactionDetail other ON other.MasterTransactionId = pay.MasterTransactionId
                            AND other.TransactionDetailId <> pay.TransactionDetailId
LEFT JOIN AccountStock sf ON sf.AccountStockId = pay.StockInfoIdFrom;

-- Version of the database structure (DbScripts: a new database is created at the current version)
CREATE FUNCTION structureVersion() RETURNS integer
LANGUAGE sql AS $$ SELECT 125 $$;

-- A card code: the prefix followed by random digits up to len characters
CREATE FUNCTION sp_GenerateCardCode(prefix varchar, len integer, OUT code varchar)
LANGUAGE plpgsql AS $$
BEGIN
    code := coalesce(prefix, '');
    WHILE length(code) < len LOOP
        code := code || floor(random() * 10)::int;
    END LOOP;
END $$;

-- Deactivates the rights (account stocks with a period) that have ended
CREATE FUNCTION sp_DeactivateRights() RETURNS void
LANGUAGE sql AS $$
    UPDATE AccountStock SET IsActive = false WHERE IsActive AND "End" IS NOT NULL AND "End" < now();
$$;

-- Clears the journals (audit events, hardware events) of the period [from, to); returns the rows deleted
CREATE FUNCTION sp_ClearDatabase(date_from timestamp, date_to timestamp) RETURNS integer
LANGUAGE plpgsql AS $$
DECLARE
    n integer;
    m integer;
BEGIN
    DELETE FROM Event WHERE DateTime >= date_from AND DateTime < date_to;
    GET DIAGNOSTICS n = ROW_COUNT;
    DELETE FROM HardwareEvent WHERE "Time" >= date_from AND "Time" < date_to;
    GET DIAGNOSTICS m = ROW_COUNT;
    RETURN n + m;
END $$;

-- Client account statement: the transactions of a super-account over a period, each payment detail with its good (the
-- names of the pay mean and of the good are their categories' names)
CREATE FUNCTION sp_reportSuperAccountTransactions(sa integer, date_from timestamp, date_to timestamp)
RETURNS TABLE (MasterTransactionId integer, TransTime timestamp, StockTypeIdFrom integer, StockInfoIdFrom integer,
               Amount numeric, AbsAmount numeric, Comment text, PayName text, GoodStockTypeIdTo integer,
               GoodStockInfoIdFrom integer, GoodStockInfoIdTo integer, GoodSuperAccountIdTo integer,
               GoodAmount numeric, GoodName text, ContractorType integer, TransactionSuperAccountIdFrom integer)
LANGUAGE sql AS $$
    SELECT mt.MasterTransactionId, mt.TransTime, sf.StockType, pay.StockInfoIdFrom,
           CASE WHEN pay.SuperAccountIdFrom = sa THEN -pay.Amount ELSE pay.Amount END, abs(pay.Amount),
           mt.ExternalId, sfc.Name, gt.StockType, good.StockInfoIdFrom, good.StockInfoIdTo, good.SuperAccountIdTo,
           good.Amount, gtc.Name, c.Type, pay.SuperAccountIdFrom
    FROM MasterTransaction mt
    JOIN TransactionDetail pay ON pay.MasterTransactionId = mt.MasterTransactionId
    LEFT JOIN AccountStock sf ON sf.AccountStockId = pay.StockInfoIdFrom
    LEFT JOIN Category sfc ON sfc.CategoryId = sf.CategoryId
    LEFT JOIN TransactionDetail good ON good.MasterTransactionId = mt.MasterTransactionId
                                    AND good.TransactionDetailId <> pay.TransactionDetailId
    LEFT JOIN AccountStock gt ON gt.AccountStockId = good.StockInfoIdTo
    LEFT JOIN Category gtc ON gtc.CategoryId = gt.CategoryId
    LEFT JOIN SuperAccount c ON c.SuperAccountId = CASE WHEN pay.SuperAccountIdFrom = sa THEN pay.SuperAccountIdTo ELSE pay.SuperAccountIdFrom END
    WHERE (pay.SuperAccountIdFrom = sa OR pay.SuperAccountIdTo = sa)
      AND mt.TransTime >= date_from AND mt.TransTime < date_to
    ORDER BY mt.TransTime, mt.MasterTransactionId;
$$;

-- Inventory use by a client over a period: each rented item with its give-out and return times
CREATE FUNCTION sp_reportInvantoryUse(sa integer, date_from timestamp, date_to timestamp)
RETURNS TABLE (OrderDetailId integer, InventoryId integer, GiveOutTime timestamp, ReturnTime timestamp, Cost numeric)
LANGUAGE sql AS $$
    SELECT d.OrderDetailId, d.InventoryId, d.GiveOutTime, d.ReturnTime, d.Cost
    FROM OrderDetail d
    JOIN LeaseOrder o ON o.LeaseOrderId = d.OrderId
    WHERE o.SuperAccountId = sa AND d.GiveOutTime >= date_from AND d.GiveOutTime < date_to
    ORDER BY d.GiveOutTime;
$$;

-- Client totals over a period per stock of the client (ClientTransactionAccessor.ClientTotals_v2): what came to the
-- client, what left it and the difference, with the stock's code and its amount now; hide_zeroes leaves out the stocks
-- whose difference is 0
CREATE FUNCTION sp_reportClientTotals_v2(sa integer, date_from timestamp, date_to timestamp, hide_zeroes boolean)
RETURNS TABLE (AccountStockId integer, StockType integer, CategoryId integer, CategoryName text, Code text,
               Income numeric, Outcome numeric, Total numeric, Amount numeric)
LANGUAGE sql AS $$
    SELECT s.AccountStockId, s.StockType, s.CategoryId, c.Name, s.Code,
           sum(CASE WHEN td.SuperAccountIdTo = sa THEN td.Amount ELSE 0 END),
           sum(CASE WHEN td.SuperAccountIdFrom = sa THEN td.Amount ELSE 0 END),
           sum(CASE WHEN td.SuperAccountIdTo = sa THEN td.Amount ELSE -td.Amount END),
           s.Amount
    FROM TransactionDetail td
    JOIN MasterTransaction mt ON mt.MasterTransactionId = td.MasterTransactionId
    JOIN AccountStock s ON s.AccountStockId = CASE WHEN td.SuperAccountIdTo = sa THEN td.StockInfoIdTo ELSE td.StockInfoIdFrom END
    LEFT JOIN Category c ON c.CategoryId = s.CategoryId
    WHERE (td.SuperAccountIdFrom = sa OR td.SuperAccountIdTo = sa)
      AND mt.TransTime >= date_from AND mt.TransTime < date_to
    GROUP BY s.AccountStockId, s.StockType, s.CategoryId, c.Name, s.Code, s.Amount
    HAVING NOT hide_zeroes OR sum(CASE WHEN td.SuperAccountIdTo = sa THEN td.Amount ELSE -td.Amount END) <> 0
    ORDER BY s.StockType, c.Name, s.AccountStockId;
$$;

-- The same per kind and category of the client's stocks (ClientTotals)
CREATE FUNCTION sp_reportClientTotals(sa integer, date_from timestamp, date_to timestamp, hide_zeroes boolean)
RETURNS TABLE (StockType integer, CategoryId integer, CategoryName text, Income numeric, Outcome numeric, Total numeric)
LANGUAGE sql AS $$
    SELECT t.StockType, t.CategoryId, t.CategoryName, sum(t.Income), sum(t.Outcome), sum(t.Total)
    FROM sp_reportClientTotals_v2(sa, date_from, date_to, false) t
    GROUP BY t.StockType, t.CategoryId, t.CategoryName
    HAVING NOT hide_zeroes OR sum(t.Total) <> 0
    ORDER BY t.StockType, t.CategoryName;
$$;

-- Paid-zone visits of a client over a period (ClientPaidZoneVisit): each pass of a zone's visit stock to the client
CREATE FUNCTION sp_reportClientPaidZoneVisit(sa integer, date_from timestamp, date_to timestamp)
RETURNS TABLE (MasterTransactionId integer, TransTime timestamp, ZoneId integer, ZoneName text, Amount numeric)
LANGUAGE sql AS $$
    SELECT mt.MasterTransactionId, mt.TransTime, v.CategoryId, c.Name, td.Amount
    FROM TransactionDetail td
    JOIN MasterTransaction mt ON mt.MasterTransactionId = td.MasterTransactionId
    JOIN AccountStock v ON v.AccountStockId = td.StockInfoIdFrom AND v.StockType = 41
    LEFT JOIN Category c ON c.CategoryId = v.CategoryId
    WHERE td.SuperAccountIdTo = sa
      AND mt.TransTime >= date_from AND mt.TransTime < date_to
    ORDER BY mt.TransTime, mt.MasterTransactionId;
$$;
