/*
 * Copies a group of exam files, with their exam, patient and every lookup row they point to, into
 * an archive context other than the one the source objects came from. AddExam is the entry point:
 * it reuses an exam found in the destination or builds a new one, then passes each file to
 * AddExamFile. Each lookup helper searches the destination context by a natural key (a name, a
 * type, or a doctor's fields) and adds a fresh copy only when nothing matches, so every non-null
 * result is tracked by the destination context. SaveChanges runs straight after each insert, so
 * the new row's ID can be read and copied into the matching foreign-key property on the next line.
 */
using System.Data.Entity;
using System.Linq;
using System.Collections.Generic;
using Zendeza.Data.Archive;
using Zendeza.Domain.Core.Archive;
using System;  
namespace Zendeza.Services.Archive
{
    /// <summary>
    /// Holds no state; every method takes the destination context as a parameter, and nothing
    /// carries over between calls.
    /// </summary>
    public static class TransferDifferentContextHelper
    {     
        /// <summary>
        /// Treats the whole list as files of one exam. For example, three files from the same
        /// source exam give one exam lookup or insert, followed by three new ExamFile rows attached
        /// to it.
        /// </summary>
        public static Exam AddExam(ArchiveContext context,  List<ExamFile> examFileToAdd)
        {
            // An empty list returns null before the context is touched, so callers must handle a
            // null result.
            if (examFileToAdd.Count == 0) return null;          
            // Only the first file's Exam is read. Every file in the list is attached to that one
            // exam, whatever its own Exam is.
            var sourceExam =  examFileToAdd.First().Exam;            
            // When the destination already holds this exam, its stored fields are kept unchanged
            // and only the new files are added to it.
            var examPresentInDestinyArchive = sourceExam.GetExamPresentInArchive(context);
            Exam res;
            if (examPresentInDestinyArchive != null)            
                res = examPresentInDestinyArchive;              
            else
            {
                // New-exam branch: scalar fields are copied and each referenced entity is resolved
                // in the destination before its ID is copied.
                res = new Exam();
                // The patient must be resolved before PatientID is set, because AddPatient saves
                // any new patient, and that save is what gives it a valid ID.
                res.Patient = AddPatient(context, sourceExam.Patient);
                res.PatientID = res.Patient.ID;
                res.Code = sourceExam.Code;
                res.Flag1 = sourceExam.Flag1;
                res.Flag2 = sourceExam.Flag2;
                res.Flag3 = sourceExam.Flag3;
                res.Flag4 = sourceExam.Flag4;
                res.Flag5 = sourceExam.Flag5;
                res.Flag6 = sourceExam.Flag6;
                res.Flag7 = sourceExam.Flag7;
                res.TransferLocked = sourceExam.TransferLocked;              
                // The marker is matched by name in the destination, as the patient is, rather than
                // reusing the source object.
                res.Marker = AddMarker(context, sourceExam.Marker);
                res.MarkerID = res.Marker.ID;
                res.Comment = sourceExam.Comment;
                context.Exams.Add(res);
                // This save assigns the new exam's ID, which AddExamFile then copies into each
                // file's ExamID.
                context.SaveChanges();

            }
            AddListExamFile(context, examFileToAdd, res);
            // Runs after all files are attached, so whatever it changes on the exam is written by
            // the SaveChanges that follows.
            res.ControlPrimary();
            context.SaveChanges();
            return res;
        }

        /// <summary>
        /// Builds one destination copy per source file, in the source's order. Because each copy is
        /// saved on its own, an exception partway through leaves the earlier files already saved.
        /// </summary>
        private static ICollection<ExamFile> AddListExamFile(ArchiveContext mainContext, ICollection<ExamFile> examFileToAdd, Exam exam)
        {
            ICollection<ExamFile> res = new List<ExamFile>();
            foreach (ExamFile examFileSrc in examFileToAdd)
            {
                res.Add(AddExamFile(mainContext, examFileSrc, exam));
            }
            return res;
        }
        /// <summary>
        /// Always inserts a new row without looking for an existing one, so passing the same source
        /// file twice gives two destination rows.
        /// </summary>
        private static ExamFile AddExamFile(ArchiveContext mainContext, ExamFile examFileSrc, Exam exam)
        {
            ExamFile examFileDst = new ExamFile();           
            examFileDst.Exam = exam;
            // The exam has already been saved by AddExam, so its ID is valid here.
            examFileDst.ExamID = examFileDst.Exam.ID;
            examFileDst.Storage = AddStorage(mainContext, examFileSrc.Storage);           
            // A file with no storage gives a null Storage, and StorageID keeps its default value.
            if (examFileDst.Storage != null) examFileDst.StorageID = examFileDst.Storage.ID;
            examFileDst.Primary = examFileSrc.Primary;
            // Unlike storage, the file type, technician, doctor, requesting doctor and department
            // go straight into helpers whose queries read their fields, so the source file must
            // carry all of them.
            examFileDst.ExamFileType = AddExamFileType(mainContext, examFileSrc.ExamFileType);
            examFileDst.ExamFileTypeID = examFileDst.ExamFileType.ID;
            examFileDst.Date = examFileSrc.Date;
            // Technician, doctor and requesting doctor share one helper. If two roles refer to the
            // same person, they resolve to the same destination row.
            examFileDst.Technician = AddDoctorTechnician(mainContext, examFileSrc.Technician);
            examFileDst.TechnicianID = examFileDst.Technician.ID;
            examFileDst.Doctor = AddDoctorTechnician(mainContext, examFileSrc.Doctor);
            examFileDst.DoctorID = examFileDst.Doctor.ID;
            examFileDst.ReqDoctor = AddDoctorTechnician(mainContext, examFileSrc.ReqDoctor);
            examFileDst.ReqDoctorID = examFileDst.ReqDoctor.ID;
            examFileDst.HospitalDepartment = AddHospitalDepartment(mainContext, examFileSrc.HospitalDepartment);
            examFileDst.HospitalDepartmentID = examFileDst.HospitalDepartment.ID;
            examFileDst.Duration = examFileSrc.Duration;
            examFileDst.PathLocal = examFileSrc.PathLocal;
            examFileDst.PathArchive = examFileSrc.PathArchive;
            examFileDst.FileDateLastModify = examFileSrc.FileDateLastModify;
            examFileDst.FileLen = examFileSrc.FileLen;
            examFileDst.Comment = examFileSrc.Comment;
            examFileDst.UsedByResource = examFileSrc.UsedByResource;
            mainContext.ExamFiles.Add(examFileDst);
            // Saving here gives the file its ID before it is returned.
            mainContext.SaveChanges();
            return examFileDst;
        }

        private static ExamFileType AddExamFileType(ArchiveContext mainContext, ExamFileType examFileTypeSrc)
        {
            // Matches on Type alone. An existing row's other columns are neither compared nor
            // updated from the source.
            var examFileType = mainContext.ExamFileTypes.Where(c => c.Type == examFileTypeSrc.Type).FirstOrDefault();
            if (examFileType != null)
                examFileTypeSrc = examFileType;
            else
            {
                // When nothing matches, a copy of the source row is added and returned; the source
                // object stays with its own context, and the copy's ID comes from this save.
                examFileTypeSrc = mainContext.ExamFileTypes.Add(new ExamFileType { Type = examFileTypeSrc.Type, Primary = examFileTypeSrc.Primary,
                    Priority = examFileTypeSrc.Priority, IsVisible = examFileTypeSrc.IsVisible, File_Exclude = examFileTypeSrc.File_Exclude,
                    File_App = examFileTypeSrc.File_App, Prefix = examFileTypeSrc.Prefix, Extension = examFileTypeSrc.Extension });
                mainContext.SaveChanges();
            }
            // Returns either the matched row or the newly added copy, both held in the reused
            // parameter variable.
            return examFileTypeSrc;
        }

        private static Storage AddStorage(ArchiveContext mainContext, Storage storage)
        {
            
            // A null storage is passed back as null, which AddExamFile allows for.
            if (storage == null) return storage;
            Storage res = mainContext.Storages.Where(c => c.Name == storage.Name).FirstOrDefault();
            if (res != null)
                storage = res ;
            else
            {
                // Only Name is copied into the new row.
                storage = mainContext.Storages.Add(new Storage { Name = storage.Name });
                mainContext.SaveChanges();
            }
            return storage;
        }

        private static Patient AddPatient(ArchiveContext mainContext, Patient patientSrc)
        {
            // Matching is left to GetEqualsPatient. A patient found there is returned as it
            // stands, and none of its fields are updated from the source.
            Patient patientDst = mainContext.GetEqualsPatient(patientSrc);
            if (patientDst != null)
                return patientDst;
            else
            {
                patientDst = new Patient();
                patientDst.Title = patientSrc.Title;
                patientDst.LastName = patientSrc.LastName;
                patientDst.FirstName = patientSrc.FirstName;
                patientDst.MiddleName = patientSrc.MiddleName;
                patientDst.BirthDate = patientSrc.BirthDate;
                patientDst.SexMale = patientSrc.SexMale;
                patientDst.Height = patientSrc.Height;
                patientDst.Weight = patientSrc.Weight;
                patientDst.Address = patientSrc.Address;
                // City, province, country, department, doctor/technician and marker are each
                // resolved by their own helper before their IDs are copied, and every one of these
                // source references is dereferenced.
                patientDst.City = AddCity(mainContext, patientSrc.City);
                patientDst.CityID = patientDst.City.ID;
                patientDst.Province = AddProvince(mainContext, patientSrc.Province);
                patientDst.ProvinceID = patientDst.Province.ID;
                patientDst.ZipCode = patientSrc.ZipCode;
                patientDst.Country = AddCountry(mainContext, patientSrc.Country);
                patientDst.CountryID = patientDst.Country.ID;
                patientDst.TelephoneHome = patientSrc.TelephoneHome;
                patientDst.TelephoneWork = patientSrc.TelephoneWork;
                patientDst.InsuranceNumber = patientSrc.InsuranceNumber;
                patientDst.InsuranceCompany = patientSrc.InsuranceCompany;
                patientDst.PatientCode1 = patientSrc.PatientCode1;
                patientDst.PatientCode2 = patientSrc.PatientCode2;
                patientDst.HospitalDepartment = AddHospitalDepartment(mainContext, patientSrc.HospitalDepartment);
                patientDst.HospitalDepartmentID = patientDst.HospitalDepartment.ID;
                patientDst.Comment = patientSrc.Comment;
                patientDst.DoctorTechnician = AddDoctorTechnician(mainContext, patientSrc.DoctorTechnician);
                patientDst.DoctorTechnicianID = patientDst.DoctorTechnician.ID;
                patientDst.Free1 = patientSrc.Free1;
                patientDst.Free2 = patientSrc.Free2;
                patientDst.Marker = AddMarker(mainContext, patientSrc.Marker);
                patientDst.MarkerID = patientDst.Marker.ID;
                patientDst.UsedByResource = patientSrc.UsedByResource;               
                patientDst.RecDate = patientSrc.RecDate;
                mainContext.Patients.Add(patientDst);
                // This save assigns the patient's ID, which AddExam copies into PatientID.
                mainContext.SaveChanges();
            }
            return patientDst;
        }

        private static DoctorTechnician AddDoctorTechnician(ArchiveContext mainContext, DoctorTechnician doctorTechnician)
        {
            // The match uses first name, last name, IsDoctor and IsInternal but not Title. For
            // example, a source entry with title "Dr" matches a stored one with no title when the
            // other four fields are equal, and the stored row is returned.
            DoctorTechnician res = mainContext.DoctorTechnicians
                                              .Where(c => c.FirstName == doctorTechnician.FirstName 
                                                       && c.LastName== doctorTechnician.LastName 
                                                       && c.IsDoctor==doctorTechnician.IsDoctor 
                                                       && c.IsInternal == doctorTechnician.IsInternal)
                                              .FirstOrDefault();
            if (res != null)
                doctorTechnician = res;
            else
            {
                // A copy of the source entity is added and saved at once, so the caller can read its
                // ID on the next line.
                doctorTechnician = mainContext.DoctorTechnicians.Add(new DoctorTechnician { Title = doctorTechnician.Title, FirstName = doctorTechnician.FirstName,
                    LastName = doctorTechnician.LastName, IsDoctor = doctorTechnician.IsDoctor, IsInternal = doctorTechnician.IsInternal });
               mainContext.SaveChanges(); 
            }
            return doctorTechnician;
        }

        private static Marker AddMarker(ArchiveContext mainContext, Marker marker)
        {
            // Markers, departments, countries, provinces and cities all match on Name alone,
            // taking the first hit. Each inserts a copy of the source object and saves when nothing
            // matches.
            Marker res = mainContext.Markers
                                    .Where(c => c.Name == marker.Name)                       
                                     .FirstOrDefault();
            if (res != null)
                marker = res;
            else
            {
                // DbSet.Add returns the entity it is given, now tracked by the destination
                // context, and this save gives it its ID.
                marker = mainContext.Markers.Add(new Marker { Name = marker.Name });
                mainContext.SaveChanges();
            }
            return marker;
        }

        /// <summary>
        /// Resolves the department for both exam files and patients, so both point at the same
        /// destination row for a given name.
        /// </summary>
        private static HospitalDepartment AddHospitalDepartment(ArchiveContext mainContext, HospitalDepartment hospitalDepartment)
        {
            HospitalDepartment res = mainContext.HospitalDepartments
                                                .Where(c => c.Name == hospitalDepartment.Name)
                                                .FirstOrDefault();
            if (res != null)
                hospitalDepartment = res;
            else
            {
                // The new department copies only Name from the source.
                hospitalDepartment = mainContext.HospitalDepartments.Add(new HospitalDepartment { Name = hospitalDepartment.Name });
               mainContext.SaveChanges();
            }
            return hospitalDepartment;
        }
        
        /// <summary>
        /// Same lookup-or-insert by Name as the marker helper, used for the patient's country.
        /// </summary>
        private static Country AddCountry(ArchiveContext mainContext, Country country)
        {
            Country res = mainContext.Countries
                                     .Where(c => c.Name == country.Name)
                                     .FirstOrDefault();
            if (res != null)
                country = res;
            else
            {
                // Only Name is copied; any other columns of the new row keep their defaults.
                country = mainContext.Countries.Add(new Country { Name = country.Name });
                mainContext.SaveChanges();
            }
            return country;
                                                
        }
        /// <summary>
        /// Used only when a new patient is built, so provinces are never added for files whose exam
        /// is already present.
        /// </summary>
        private static Province AddProvince(ArchiveContext mainContext, Province province)
        {
            Province res = mainContext.Provinces
                                       .Where(c => c.Name == province.Name)
                                       .FirstOrDefault();
            if (res != null)
               province = res;
            else
            {
                province = mainContext.Provinces.Add(new Province { Name = province.Name });
                mainContext.SaveChanges();
            }
            return province;
        }
        /// <summary>
        /// Like country and province, it is reached only through AddPatient, and a null city on the
        /// source patient is not handled.
        /// </summary>
        private static City AddCity(ArchiveContext mainContext, City city)
        {
            City res = mainContext.Cities
                                  .Where(c => c.Name == city.Name)
                                  .FirstOrDefault();
            if (res != null)
                city = res;
            else
            {
                // The new city is saved at once, because AddPatient reads its ID on the next line.
                city = mainContext.Cities.Add(new City { Name = city.Name });
                mainContext.SaveChanges();
            }
            return city;
        }
    }


    
}
