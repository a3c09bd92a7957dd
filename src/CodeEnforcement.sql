-- Schema of the code enforcement module. The tables StatusCode, CaseType, "Case", Inspection,
-- Review and CaseStatusRule belong to other modules; they hold only what this module reads.
CREATE TABLE StatusCode (
    Code TEXT PRIMARY KEY,
    Description TEXT
);

CREATE TABLE CaseType (
    CaseTypeKey INTEGER PRIMARY KEY AUTOINCREMENT,
    CaseType TEXT NOT NULL UNIQUE
);

CREATE TABLE "Case" (
    CaseKey INTEGER PRIMARY KEY AUTOINCREMENT,
    CaseType INTEGER REFERENCES CaseType (CaseTypeKey),
    CaseInfoStatus TEXT REFERENCES StatusCode (Code)
);

CREATE TABLE Inspection (
    CaseInspectionKey INTEGER PRIMARY KEY AUTOINCREMENT,
    "Case" INTEGER REFERENCES "Case" (CaseKey)
);

CREATE TABLE Review (
    ReviewKey INTEGER PRIMARY KEY AUTOINCREMENT,
    "Case" INTEGER REFERENCES "Case" (CaseKey)
);

CREATE TABLE CaseStatusRule (
    CaseStatusRuleKey INTEGER PRIMARY KEY AUTOINCREMENT,
    CaseType INTEGER REFERENCES CaseType (CaseTypeKey),
    Status TEXT REFERENCES StatusCode (Code),
    NextStatus TEXT REFERENCES StatusCode (Code)
);

CREATE TABLE CodeViolationGroup (
    Code TEXT PRIMARY KEY,
    Description TEXT,
    EffectiveDate DATETIME,
    ExpireDate DATETIME
);

CREATE TABLE CodeViolation (
    Code TEXT PRIMARY KEY,
    CodeViolationGroup TEXT REFERENCES CodeViolationGroup (Code),
    StandardsGroup TEXT,
    CodeSection TEXT,
    Description TEXT,
    CodeText TEXT,
    BookYear TEXT,
    EffectiveDate DATETIME,
    ExpireDate DATETIME
);

CREATE TABLE CaseTypeCodeViolationGroup (
    CaseTypeCodeViolationGroupKey INTEGER PRIMARY KEY AUTOINCREMENT,
    CaseType INTEGER REFERENCES CaseType (CaseTypeKey),
    CodeViolationGroup TEXT REFERENCES CodeViolationGroup (Code),
    EffectiveDate DATETIME,
    ExpireDate DATETIME,
    UNIQUE (CaseType, CodeViolationGroup)
);

CREATE TABLE ViolatedCode (
    CaseInspectionCodeViolationKey INTEGER PRIMARY KEY AUTOINCREMENT,
    "Case" INTEGER REFERENCES "Case" (CaseKey),
    Inspection INTEGER REFERENCES Inspection (CaseInspectionKey),
    ReviewKey INTEGER REFERENCES Review (ReviewKey),
    ViolationCode TEXT REFERENCES CodeViolation (Code),
    ViolationStatus TEXT REFERENCES StatusCode (Code),
    ViolationDateTime DATETIME,
    StatusDateTime DATETIME,
    Location TEXT,
    Comments TEXT
);
