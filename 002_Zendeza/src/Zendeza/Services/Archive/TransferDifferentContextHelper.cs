/*
 * Copies a set of exam files from another context into the given ArchiveContext, under one target
 * exam. AddExam reuses an exam the target already holds, or builds a new one after resolving its
 * patient and marker. It then creates one new ExamFile per source file, and each file resolves its
 * storage, type, people and department through the lookup helpers. Every resolved record is a row
 * of the target, so its ID can be copied into the matching foreign key right away. New rows are
 * saved one at a time, so a single call can run SaveChanges many times.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Zendeza.Data.Archive;
using Zendeza.Domain.Core.Archive;

namespace Zendeza.Services.Archive
{
    /// <summary>
    /// Copies an exam and its files into the target context. Each linked lookup record is matched
    /// in the target by its natural key and reused, or a copy is added and saved at once, so its
    /// store-generated ID is ready before the next step copies it into a foreign key.
    /// </summary>
    public static class TransferDifferentContextHelper
    {
        /// <summary>
        /// Only the first file's Exam is read, so every file in the list ends up under that one
        /// target exam whatever its own Exam is. The result is the target exam after its new files
        /// are added and ControlPrimary has run.
        /// </summary>
        public static Exam AddExam(ArchiveContext context, List<ExamFile> examFileToAdd)
        {
            // An empty list returns null before the context is queried or saved.
            if (examFileToAdd.Count == 0)
            {
                return null;
            }

            Exam exam;
            var examTmp = examFileToAdd.First().Exam;
            //controllo presenaza esame paziente
            var examPresentInArchive = examTmp.GetExamPresentInArchive(context);
            if (examPresentInArchive != null)
            {
                exam = examPresentInArchive;
            }else{
                //aggiungo se esame non è presente
                exam = new Exam();

                // The patient is resolved first, so it already has a target ID when PatientID is
                // set. A newly added patient gets that ID from the SaveChanges inside AddPatient.
                exam.Patient = AddPatient(context, examTmp.Patient);
                exam.PatientID = exam.Patient.ID;
                exam.Code = examTmp.Code;
                exam.Flag1 = examTmp.Flag1;
                exam.Flag2 = examTmp.Flag2;
                exam.Flag3 = examTmp.Flag3;
                exam.Flag4 = examTmp.Flag4;
                exam.Flag5 = examTmp.Flag5;
                exam.Flag6 = examTmp.Flag6;
                exam.Flag7 = examTmp.Flag7;
                exam.IsTransferLocked = examTmp.IsTransferLocked;
                // examTmp.Marker must be non-null here, because AddMarker reads its Name.
                exam.Marker = AddMarker(context, examTmp.Marker);
                exam.MarkerID = exam.Marker.ID;
                exam.Comment = examTmp.Comment;

                context.Exams.Add(exam);
                // Saving here gives the new exam its store ID before CreateExamFile copies it into
                // ExamID. Without this save, each file would take the unsaved default ID.
                context.SaveChanges();
            }

            // Runs for a reused exam and a new one alike, so files are only ever added, never
            // merged with files the exam already has.
            AddExamFiles(context, examFileToAdd, exam);

            // ControlPrimary runs once all new files are attached, and the SaveChanges after it
            // stores any change it makes.
            exam.ControlPrimary();
            context.SaveChanges();

            return exam;
        }

        /// <summary>
        /// Returns the new entities in the same order as the input, and each one is saved before
        /// the next is built.
        /// </summary>
        private static ICollection<ExamFile> AddExamFiles(ArchiveContext context, ICollection<ExamFile> examFilesToTransfer,
            Exam targetExam)
        {
            ICollection<ExamFile> examFilesAdded = new List<ExamFile>();
            foreach (var examFile in examFilesToTransfer)
            {
                examFilesAdded.Add(CreateExamFile(context, examFile, targetExam));
            }

            return examFilesAdded;
        }

        /// <summary>
        /// A new entity is built instead of attaching the source one, so no source row is tracked
        /// by the target context. targetExam must already have its ID.
        /// </summary>
        private static ExamFile CreateExamFile(ArchiveContext context, ExamFile examFile, Exam targetExam)
        {
            var examFileNew = new ExamFile();
            examFileNew.Exam = targetExam;
            examFileNew.ExamID = examFileNew.Exam.ID;
            // Storage is the only optional reference here. AddStorage passes null through, and
            // StorageID then keeps its default.
            examFileNew.Storage = AddStorage(context, examFile.Storage);
            if (examFileNew.Storage != null)
            {
                examFileNew.StorageID = examFileNew.Storage.ID;
            }

            examFileNew.Primary = examFile.Primary;
            examFileNew.ExamFileType = AddExamFileType(context, examFile.ExamFileType);
            examFileNew.ExamFileTypeID = examFileNew.ExamFileType.ID;
            examFileNew.Date = examFile.Date;
            // Technician, Doctor and ReqDoctor are resolved one after another. If the same new
            // person fills two roles, the first lookup adds and saves them, and the second lookup
            // finds that row, so only one row is created.
            examFileNew.Technician = AddDoctorTechnician(context, examFile.Technician);
            examFileNew.TechnicianID = examFileNew.Technician.ID;
            examFileNew.Doctor = AddDoctorTechnician(context, examFile.Doctor);
            examFileNew.DoctorID = examFileNew.Doctor.ID;
            examFileNew.ReqDoctor = AddDoctorTechnician(context, examFile.ReqDoctor);
            examFileNew.ReqDoctorID = examFileNew.ReqDoctor.ID;
            examFileNew.HospitalDepartment = AddHospitalDepartment(context, examFile.HospitalDepartment);
            examFileNew.HospitalDepartmentID = examFileNew.HospitalDepartment.ID;
            examFileNew.Duration = examFile.Duration;
            examFileNew.PathLocal = examFile.PathLocal;
            examFileNew.PathArchive = examFile.PathArchive;
            examFileNew.FileDateLastModify = examFile.FileDateLastModify;
            examFileNew.FileLen = examFile.FileLen;
            examFileNew.Comment = examFile.Comment;
            examFileNew.UsedByResource = examFile.UsedByResource;

            // Each file is saved on its own, so a failure partway leaves the earlier files stored.
            context.ExamFiles.Add(examFileNew);
            context.SaveChanges();

            return examFileNew;
        }

        /// <summary>
        /// Matches on Type alone. An existing row is returned as it is, so if the source has a
        /// different Priority or Prefix, the target keeps its own values.
        /// </summary>
        private static ExamFileType AddExamFileType(ArchiveContext context, ExamFileType examFileType)
        {
            ExamFileType examFileTypeEquivalent = context.ExamFileTypes
                .Where(a => a.Type == examFileType.Type)
                .FirstOrDefault<ExamFileType>();

            if (examFileTypeEquivalent != null)
            {
                examFileType = examFileTypeEquivalent;
            }
            else
            {
                // A copy of the incoming instance is added, so the source row stays with its own
                // context and the copy's key is the one the target store assigns on save.
                examFileType = context.ExamFileTypes.Add(new ExamFileType { Type = examFileType.Type, Primary = examFileType.Primary,
                    Priority = examFileType.Priority, IsVisible = examFileType.IsVisible, File_Exclude = examFileType.File_Exclude,
                    File_App = examFileType.File_App, Prefix = examFileType.Prefix, Extension = examFileType.Extension });
                context.SaveChanges();
            }

            return examFileType;
        }

        /// <summary>
        /// A null storage gives a null result. Otherwise the match is by Name, and a new copy
        /// carries only the Name.
        /// </summary>
        private static Storage AddStorage(ArchiveContext context, Storage storage)
        {
            if (storage == null)
            {
                return storage; 
            }
            // FirstOrDefault takes the first of any duplicate names. The comparison runs in the
            // database, so its case handling follows the store's collation.
            Storage storageEquivalent = context.Storages
                .Where(a => a.Name == storage.Name)
                .FirstOrDefault<Storage>();

            if (storageEquivalent != null)
            {
                storage = storageEquivalent;
            }
            else
            {
                storage = context.Storages.Add(new Storage { Name = storage.Name });
                context.SaveChanges();
            }

            return storage;
        }

        /// <summary>
        /// The context's GetEqualsPatient decides which patient counts as equal. A match is
        /// returned unchanged, and no source fields are copied onto it.
        /// </summary>
        private static Patient AddPatient(ArchiveContext context, Patient patient)
        {
            Patient patientEquivalent = context.GetEqualsPatient(patient);
            if (patientEquivalent != null)
            {
                return patientEquivalent;
            }else{
                patientEquivalent = new Patient();

                patientEquivalent.Title = patient.Title;
                patientEquivalent.LastName = patient.LastName;
                patientEquivalent.FirstName = patient.FirstName;
                patientEquivalent.MiddleName = patient.MiddleName;
                patientEquivalent.BirthDate = patient.BirthDate;
                patientEquivalent.SexMale = patient.SexMale;
                patientEquivalent.Height = patient.Height;
                patientEquivalent.Weight = patient.Weight;
                patientEquivalent.Address = patient.Address;
                // City, province and country are looked up in separate tables by name, so a city
                // and a province with the same name are still two rows. Each lookup reads Name, so
                // none of these references may be null.
                patientEquivalent.City = AddCity(context, patient.City);
                patientEquivalent.CityID = patientEquivalent.City.ID;
                patientEquivalent.Province = AddProvince(context, patient.Province);
                patientEquivalent.ProvinceID = patientEquivalent.Province.ID;
                patientEquivalent.ZipCode = patient.ZipCode;
                patientEquivalent.Country = AddCountry(context, patient.Country);
                patientEquivalent.CountryID = patientEquivalent.Country.ID;
                patientEquivalent.TelephoneHome = patient.TelephoneHome;
                patientEquivalent.TelephoneWork = patient.TelephoneWork;
                patientEquivalent.InsuranceNumber = patient.InsuranceNumber;
                patientEquivalent.InsuranceCompany = patient.InsuranceCompany;
                patientEquivalent.PatientCode1 = patient.PatientCode1;
                patientEquivalent.PatientCode2 = patient.PatientCode2;
                // The department and doctor reuse the helpers that exam files call, so a patient
                // and their files share one row per name.
                patientEquivalent.HospitalDepartment = AddHospitalDepartment(context, patient.HospitalDepartment);
                patientEquivalent.HospitalDepartmentID = patientEquivalent.HospitalDepartment.ID;
                patientEquivalent.Comment = patient.Comment;
                patientEquivalent.DoctorTechnician = AddDoctorTechnician(context, patient.DoctorTechnician);
                patientEquivalent.DoctorTechnicianID = patientEquivalent.DoctorTechnician.ID;
                patientEquivalent.Free1 = patient.Free1;
                patientEquivalent.Free2 = patient.Free2;
                patientEquivalent.Marker = AddMarker(context, patient.Marker);
                patientEquivalent.MarkerID = patientEquivalent.Marker.ID;
                patientEquivalent.UsedByResource = patient.UsedByResource;
                // All references are resolved and saved before the patient is added, so each
                // foreign key holds a real target ID.
                patientEquivalent.RecDate = patient.RecDate;
                
                context.Patients.Add(patientEquivalent);
                context.SaveChanges();
            }

            return patientEquivalent;
        }

        private static DoctorTechnician AddDoctorTechnician(ArchiveContext context,
            DoctorTechnician doctorTechnician)
        {
            // All four fields must match. Title is not part of the key and is copied only when a
            // new row is made. For example, two people with the same name who differ only in
            // IsInternal get two rows.
            DoctorTechnician doctorTechnicianEquivalent = context.DoctorTechnicians
                .Where(a => a.FirstName == doctorTechnician.FirstName &&
                            a.LastName == doctorTechnician.LastName &&
                            a.IsDoctor == doctorTechnician.IsDoctor &&
                            a.IsInternal == doctorTechnician.IsInternal)
                .FirstOrDefault<DoctorTechnician>();

            if (doctorTechnicianEquivalent != null)
            {
                doctorTechnician = doctorTechnicianEquivalent;
            }
            else
            {
                doctorTechnician = context.DoctorTechnicians.Add(new DoctorTechnician { Title = doctorTechnician.Title, FirstName = doctorTechnician.FirstName,
                    LastName = doctorTechnician.LastName, IsDoctor = doctorTechnician.IsDoctor, IsInternal = doctorTechnician.IsInternal });
                context.SaveChanges();
            }

            return doctorTechnician;
        }

        private static Marker AddMarker(ArchiveContext context,
            Marker marker)
        {
            // Matches on Name alone, and a new marker carries only its Name.
            Marker markerEquivalent = context.Markers
                .Where(a => a.Name == marker.Name)
                .FirstOrDefault<Marker>();

            if (markerEquivalent != null)
            {
                marker = markerEquivalent;
            }
            else
            {
                marker = context.Markers.Add(new Marker { Name = marker.Name });
                context.SaveChanges();
            }
            return marker;
        }

        private static HospitalDepartment AddHospitalDepartment(ArchiveContext context,
            HospitalDepartment hospitalDepartment)
        {
            // Matches on Name alone. A new department copies only the Name and is saved so its ID
            // is ready.
            HospitalDepartment hospitalDepartmentEquivalent = context.HospitalDepartments
                .Where(a => a.Name == hospitalDepartment.Name)
                .FirstOrDefault<HospitalDepartment>();

            if (hospitalDepartmentEquivalent != null)
            {
                hospitalDepartment = hospitalDepartmentEquivalent;
            }
            else
            {
                hospitalDepartment = context.HospitalDepartments.Add(new HospitalDepartment { Name = hospitalDepartment.Name });
                context.SaveChanges();
            }
            return hospitalDepartment;
        }

        private static Country AddCountry(ArchiveContext context,
            Country country)
        {
            // Matches on Name alone. A new country copies only the Name.
            Country countryEquivalent = context.Countries
                .Where(a => a.Name == country.Name)
                .FirstOrDefault<Country>();

            if (countryEquivalent != null)
            {
                country = countryEquivalent;
            }
            else
            {
                country = context.Countries.Add(new Country { Name = country.Name });
                context.SaveChanges();
            }
            return country;
        }

        private static Province AddProvince(ArchiveContext context,
            Province province)
        {
            // Matches on Name alone. A new province copies only the Name.
            Province provinceEquivalent = context.Provinces
                .Where(a => a.Name == province.Name)
                .FirstOrDefault<Province>();

            if (provinceEquivalent != null)
            {
                province = provinceEquivalent;
            }
            else
            {
                province = context.Provinces.Add(new Province { Name = province.Name });
                context.SaveChanges();
            }
            return province;
        }

        private static City AddCity(ArchiveContext context,
            City city)
        {
            // Matches on Name alone. A new city copies only the Name and is saved before the
            // patient takes its ID.
            City cityEquivalent = context.Cities
                .Where(a => a.Name == city.Name)
                .FirstOrDefault<City>();

            if (cityEquivalent != null)
            {
                city = cityEquivalent;
            }
            else
            {
                city = context.Cities.Add(new City { Name = city.Name });
                context.SaveChanges();
            }
            return city;
        }
    }
}
