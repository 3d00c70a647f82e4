-- Stand-in for the archive SQL Server: rows of the sample source archive for the try (run after
-- archive-schema.sql). Exam 1 is left locked by an earlier run while its files are marked as used by
-- the source resource "SampleSource"; the service clears that lock when it starts.
INSERT INTO Country (ID, Name) VALUES (1, 'Italia');
INSERT INTO Province (ID, Name) VALUES (1, 'MI');
INSERT INTO City (_ID, _Name) VALUES (1, 'Milano');
INSERT INTO Marker (_ID, _Name) VALUES (3, 'Unknown');
INSERT INTO HospitalDepartment (Id, Name) VALUES (8, 'Neurologia');
INSERT INTO DoctorTechnician (ID, Title, FirstName, LastName, IsDoctor, IsInternal) VALUES (17, 'Dr', 'Anna', 'Rossi', 1, 1);
INSERT INTO ExamFileType (Id, Type, "Primary", Priority, IsVisible, File_Exclude, Prefix, Extension) VALUES
    (1, 'EEG', 1, 1, 1, 0, 'EEG', 'trc'), (4, 'Report', 0, 5, 1, 0, 'REP', 'pdf'), (12, 'PatMkr', 0, 9, 0, 0, 'MKR', '');
INSERT INTO Patient (ID, Title, LastName, FirstName, BirthDate, SexMale, Height, Weight, CityID, ProvinceID, CountryID,
    PatientCode1, HospitalDepartmentID, DoctorTechnicianID, MarkerID, UsedByResource, RecDate)
    VALUES (1, '', 'Bianchi', 'Mario', '1970-05-17 00:00:00', 1, 0, 0, 1, 1, 1, '', 8, 17, 3, 'SampleSource', '2026-01-02 00:00:00');
INSERT INTO Exam (_ID, _PatientID, Code, Flag1, Flag2, Flag3, Flag4, Flag5, Flag6, Flag7, TransferLocked, _MarkerID, Comment)
    VALUES (1, 1, '', 0, 0, 0, 0, 0, 0, 0, 1, 3, '');
INSERT INTO ExamFile (_ID, _ExamID, _Primary, _ExamFileTypeID, _Date, _TechnicianID, _DoctorID, _ReqDoctorID,
    _HospitalDepartmentID, _Duration, _PathLocal, _PathArchive, _FileDateLastModify, _FileLen, _Comment, _UsedByResource) VALUES
    (1, 1, 1, 1, '2026-03-04 10:00:00', 17, 17, 17, 8, 0, 'TwRemExams/Patient_1/EEG_1.trc', '', '2026-03-04 10:00:00', 0, '', 'SampleSource'),
    (2, 1, 0, 4, '2026-03-04 10:01:00', 17, 17, 17, 8, 0, 'TwRemExams/Patient_1/REP_2.pdf', '', '2026-03-04 10:01:00', 0, '', 'SampleSource');
