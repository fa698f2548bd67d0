-- Example data for the SQL Server stand-in (SQLite): dates are relative to the day it starts.
INSERT INTO _SampleTypes (Id, Label) VALUES (0, 'Spike'), (1, 'Unknown'), (2, 'QC'), (3, 'Blank'),
    (4, 'Calib Standard'), (5, 'Reslope Standard'), (6, 'Recovery'), (7, 'Duplicate'), (12, 'Rinse'),
    (20, 'FullFrame'), (21, 'TimeScan');
INSERT INTO _ModeTypes (Id, Label) VALUES (0, 'Intensity'), (1, 'Intensity Ratio'),
    (2, 'Stdized Intensity Ratio'), (3, 'Concentration');
INSERT INTO Users (Id, Name) VALUES (1, 'Alice Moreau'), (2, 'Bruno Keller'), (3, 'Chen Wei');
INSERT INTO Instruments (Id, Name) VALUES (1, 'Spectrometer A'), (2, 'Spectrometer B');
INSERT INTO Library (Id, Name) VALUES (1, 'Steel'), (2, 'Alloys'), (3, 'Water');

INSERT INTO Methods (Id, Name, Version, DateCreated, DateModified, Description, Creator, ModifiedBy, Locked, InstrumentId) VALUES
    (1, 'SteelTrace', 1, '2026-01-10 09:00:00', '2026-01-10 09:00:00', 'Trace metals in steel', 'Alice Moreau', 'Alice Moreau', 1, 1),
    (2, 'SteelTrace', 2, '2026-06-02 09:00:00', '2026-06-02 09:00:00', 'Trace metals in steel, Mn added', 'Alice Moreau', 'Bruno Keller', 0, 1),
    (3, 'AlloyMajor', 1, '2026-02-14 09:00:00', '2026-02-14 09:00:00', 'Major alloy elements', 'Bruno Keller', 'Bruno Keller', 1, 2),
    (4, 'AlloyMajor', 2, '2026-07-20 09:00:00', '2026-07-20 09:00:00', 'Major alloy elements, new lines', 'Bruno Keller', 'Chen Wei', 0, 2);

INSERT INTO Sequences (Id, Name, DateCreated, Description, AuditMode, MethodId, FamilyId, ParentID) VALUES
    (1, 'Morning steel run', datetime('now', 'localtime', 'start of day', '+7 hours'), 'Daily steel batch', 0, 2, 1, 0),
    (2, 'Alloy check', datetime('now', 'localtime', 'start of day', '-1 day', '+9 hours'), 'Alloy lot check', 1, 4, 2, 0),
    (3, 'Water survey', datetime('now', 'localtime', 'start of day', '-3 days', '+13 hours'), 'River water', 0, 1, 3, 0),
    (4, 'Archive run', datetime('now', 'localtime', 'start of day', '-20 days', '+8 hours'), 'Old steel lot', 0, 1, 4, 0);

-- Id, name, days back, hour, type, mode, active, user, instrument, folder, method, sequence
WITH S (Id, Name, Back, Hr, T, Mo, Act, U, I, L, M, Q) AS (VALUES
    (1, 'Steel A-01', 0, 8.0, 1, 3, 1, 1, 1, 1, 2, 1),
    (2, 'Steel A-02', 0, 8.3, 1, 3, 1, 1, 1, 1, 2, 1),
    (3, 'Cal Std 1', 0, 7.5, 4, 0, 1, 1, 1, 1, 2, 1),
    (4, 'Reslope Std 1', 0, 7.7, 5, 1, 1, 2, 1, 1, 2, 1),
    (5, 'QC Check 1', 0, 9.0, 2, 3, 1, 2, 1, 1, 2, 1),
    (6, 'Blank 1', 0, 7.2, 3, 3, 1, 1, 1, 1, 2, 1),
    (7, 'Alloy B-01', 1, 10.0, 1, 3, 1, 2, 2, 2, 4, 2),
    (8, 'Alloy B-01 Dup', 1, 10.5, 7, 3, 0, 2, 2, 2, 4, 2),
    (9, 'Alloy Spike', 1, 11.0, 0, 2, 1, 3, 2, 2, 4, 2),
    (10, 'River W-01', 3, 14.0, 1, 3, 1, 3, 1, 3, 1, 3),
    (11, 'River W-01 Recovery', 3, 14.5, 6, 3, 1, 3, 1, 3, 1, 3),
    (12, 'Rinse 1', 0, 8.6, 12, 0, 1, 1, 1, 1, 2, 1),
    (13, 'Full frame', 0, 9.5, 20, 0, 1, 1, 1, 1, 2, 1),
    (14, 'Time scan', 1, 11.5, 21, 0, 1, 2, 2, 2, 4, 2),
    (15, 'Old steel 7', 20, 8.5, 1, 3, 0, 1, 1, 1, 1, 4))
INSERT INTO Samples (Id, Name, AcquireDate, SampleTypeId, ModeId, UserId, InstrumentId, LibraryId, MethodId, SequenceId,
    Comment, Custom1, CorrectionFactor, SampleWeight, NominalWeight, InitialVolume, FinalVolume, AdjustmentFactor,
    Active, SemiQuant, Reprocessed, CalculateByMSA, CheckTableNameId)
SELECT Id, Name, datetime('now', 'localtime', 'start of day', '-' || Back || ' days', '+' || CAST(Hr * 60 AS INT) || ' minutes'),
    T, Mo, U, I, L, M, Q, 'Example sample ' || Id, 'Lot ' || (100 + Q), 1.0, 0.25 + Id / 100.0, 0.25, 10.0, 50.0, 1.0,
    Act, 0, 0, 0, 0
FROM S;

-- Each sample measures the first three lines, odd ones all five; a rinse measures manganese alone.
WITH L (Ix, Elem, Sym, Wl, Ord, Dup) AS (VALUES
    (0, 'Iron', 'Fe', 259.94, 1, 1), (1, 'Chromium', 'Cr', 267.716, 1, 1), (2, 'Nickel', 'Ni', 231.604, 1, 1),
    (3, 'Manganese', 'Mn', 257.61, 2, 1), (4, 'Iron', 'Fe', 259.94, 1, 2))
INSERT INTO ElementLines (SampleId, LineIndex, ElementName, ElementSymbol, Wavelength, iOrder, DuplicateNumber,
    InternalStandard, Units, PrintAverageResult, AverageResult, StandardDeviation, PercentRSD, FailFlags, ConcentrationFactor,
    PerformCheck, CheckResultCode, CheckFlag, UseSigFigs, SignificantFigures, CalibrationCorrCoeff, IEC, AutoDilutionFactor,
    Reprocessed, PerformMDLCheck, MDL, PerformMQLCheck, MQL)
SELECT Samples.Id, L.Ix, L.Elem, L.Sym, L.Wl, L.Ord, L.Dup, 0, 'ppm',
    printf('%.3f', Samples.Id + L.Ix / 10.0), Samples.Id + L.Ix / 10.0, 0.01, 0.5, 0, 1.0,
    0, 0, '', 1, 4, 0.9995, 0, 1.0, 0, 0, 0.001, 0, 0.003
FROM Samples CROSS JOIN L
WHERE (Samples.SampleTypeId = 12 AND L.Ix = 3)
   OR (Samples.SampleTypeId <> 12 AND L.Ix < CASE WHEN Samples.Id % 2 = 1 THEN 5 ELSE 3 END);

-- Three repeats a line.
WITH R (N) AS (VALUES (1), (2), (3))
INSERT INTO ResultRepeats (SampleId, LineIndex, ExposureNumber, Result, RawDataAvgBack, RawDataCenter, FailFlag)
SELECT SampleId, LineIndex, R.N, AverageResult, 50.0 + R.N, 1000.0 + SampleId * 10 + LineIndex * 100 + R.N * 2, 0
FROM ElementLines CROSS JOIN R;
