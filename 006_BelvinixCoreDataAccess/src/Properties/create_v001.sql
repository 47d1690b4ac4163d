-- Create script of the database (DbScripts "create_v001"), PostgreSQL.
-- Identifiers are unquoted, so PostgreSQL folds them to lower case, as the code's own SQL expects; the mapping
-- (stubs/BLToolkit DbManager) writes them unquoted too and quotes only reserved words, which are quoted here the same way.

-- Security (001_AAASecurity): users and groups, protected objects, permissions, audit journal and settings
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

-- Configuration and licensing (004_BelvinixCommonMisc): the global configuration (one row, the XML of
-- GlobalConfiguration as text) and the key-value store (DK.License.Server.Host names the licence server)
CREATE TABLE GlobalConfig (
    Config      text         NOT NULL
);

CREATE TABLE Storage (
    Key         varchar(256) PRIMARY KEY,
    Object      text         NULL
);

-- Entities of the model (007_BelvinixCoreDataModel): clients (super accounts), their stocks (one table for all stock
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

