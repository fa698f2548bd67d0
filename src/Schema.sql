-- The instrument database that the data tiers read.
CREATE TABLE _SampleTypes (Id INT NOT NULL PRIMARY KEY, Label NVARCHAR(50) NOT NULL);
CREATE TABLE _ModeTypes (Id INT NOT NULL PRIMARY KEY, Label NVARCHAR(50) NOT NULL);
CREATE TABLE Users (Id INT NOT NULL PRIMARY KEY, Name NVARCHAR(50) NOT NULL);
CREATE TABLE Instruments (Id INT NOT NULL PRIMARY KEY, Name NVARCHAR(50) NOT NULL);
CREATE TABLE Library (Id INT NOT NULL PRIMARY KEY, Name NVARCHAR(50) NOT NULL);

CREATE TABLE Methods (
    Id INT NOT NULL PRIMARY KEY, Name NVARCHAR(50) NOT NULL, Version INT NOT NULL,
    DateCreated DATETIME, DateModified DATETIME, DateDeleted DATETIME,
    Description NVARCHAR(255), Creator NVARCHAR(50), ModifiedBy NVARCHAR(50), Locked BIT,
    InstrumentId INT NOT NULL);

CREATE TABLE Sequences (
    Id INT NOT NULL PRIMARY KEY, Name NVARCHAR(50) NOT NULL, DateCreated DATETIME NOT NULL,
    Description NVARCHAR(255), AuditMode BIT, MethodId INT NOT NULL, FamilyId INT, ParentID INT);

CREATE TABLE Samples (
    Id INT NOT NULL PRIMARY KEY, Name NVARCHAR(100) NOT NULL, AcquireDate DATETIME NOT NULL,
    SampleTypeId INT NOT NULL, ModeId INT NOT NULL, UserId INT NOT NULL, InstrumentId INT NOT NULL,
    LibraryId INT NOT NULL, MethodId INT NOT NULL, SequenceId INT NOT NULL,
    Comment NVARCHAR(255), Custom1 NVARCHAR(50), Custom2 NVARCHAR(50), Custom3 NVARCHAR(50),
    CorrectionFactor FLOAT, SampleWeight FLOAT, NominalWeight FLOAT, InitialVolume FLOAT,
    FinalVolume FLOAT, AdjustmentFactor FLOAT, Active BIT NOT NULL, SemiQuant BIT, Reprocessed BIT,
    StorageDate DATETIME, CalculateByMSA BIT, CheckTableNameId INT, ReferenceSampleID INT);

CREATE TABLE ElementLines (
    SampleId INT NOT NULL, LineIndex INT NOT NULL,
    ElementName NVARCHAR(50) NOT NULL, ElementSymbol NVARCHAR(3) NOT NULL, Wavelength FLOAT NOT NULL,
    iOrder INT NOT NULL, DuplicateNumber INT NOT NULL, InternalStandard BIT, Units NVARCHAR(20),
    PrintAverageResult NVARCHAR(30), AverageResult FLOAT, StandardDeviation FLOAT, PercentRSD FLOAT,
    FailFlags INT, ConcentrationFactor FLOAT,
    PerformLowPrtLimCheck BIT, LowPrintLimit FLOAT, PerformHighPrtLimCheck BIT, HighPrintLimit FLOAT,
    PerformCheck BIT, CheckResultCode INT, CheckFlag NVARCHAR(10), CheckValue FLOAT, CheckUnits NVARCHAR(20),
    LowCheckWarn FLOAT, HighCheckWarn FLOAT, LowCheckFail FLOAT, HighCheckFail FLOAT,
    UseSigFigs BIT, SignificantFigures INT, CalibrationCorrCoeff FLOAT,
    IEC BIT, IntStdReference NVARCHAR(50), AutoDilutionFactor FLOAT, Reprocessed BIT,
    PerformMDLCheck BIT, MDL FLOAT, PerformMQLCheck BIT, MQL FLOAT,
    PRIMARY KEY (SampleId, LineIndex));

CREATE TABLE ResultRepeats (
    SampleId INT NOT NULL, LineIndex INT NOT NULL, ExposureNumber INT NOT NULL,
    Result FLOAT, RawDataAvgBack FLOAT, RawDataCenter FLOAT, FailFlag INT,
    PRIMARY KEY (SampleId, LineIndex, ExposureNumber));
