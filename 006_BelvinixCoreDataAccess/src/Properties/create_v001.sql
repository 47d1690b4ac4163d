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

CREATE TABLE "Storage" (
    "Key"       varchar(256) PRIMARY KEY,
    "Object"    text         NULL
);
