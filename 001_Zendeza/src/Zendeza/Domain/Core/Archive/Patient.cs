/*
 * Patient record with personal, address, insurance and related-entity fields, plus its exams.
 * Equality depends on a database option read once in the constructor: with it on, matching
 * non-empty PatientCode1 values decide, otherwise first name, last name and birth date must all
 * match. SetVisibleInResource and SetInvisibleInResource link or unlink the patient and a resource
 * through patient-marker exam files whose UsedByResource holds the resource's Description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zendeza.Data.BackgroundTransfer;
using Zendeza.Domain.Core.Archive.Types;

namespace Zendeza.Domain.Core.Archive
{
    public class Patient : IEquatable<Patient>
    {
        /// <summary>
        /// Copied from the global option when the patient is built and fixed afterwards; Equals
        /// reads only the calling side's copy, and GetHashCode returns a constant while it is set.
        /// </summary>
        readonly bool hasPatientCode1AsPrimaryKey;
        public int ID { get; set; }
        public string Title { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public DateTime BirthDate { get; set; }
        public bool SexMale { get; set; }
        public short Height { get; set; }
        public short Weight { get; set; }

        public string Address { get; set; }
        public int CityID { get; set; }
        public virtual City City { get; set; }
        public int ProvinceID { get; set; }
        public virtual Province Province { get; set; }
        public string ZipCode { get; set; }

        public int CountryID { get; set; }
        public virtual Country Country { get; set; }

        public string TelephoneHome { get; set; }
        public string TelephoneWork { get; set; }

        public string InsuranceNumber { get; set; }
        public string InsuranceCompany { get; set; }

        public string PatientCode1 { get; set; }
        public string PatientCode2 { get; set; }

        public int HospitalDepartmentID { get; set; }
        public virtual HospitalDepartment HospitalDepartment { get; set; }


        public string Comment { get; set; }

        public int DoctorTechnicianID { get; set; }
        public virtual DoctorTechnician DoctorTechnician { get; set; }
        public string Free1 { get; set; }
        public string Free2 { get; set; }
        public int MarkerID { get; set; }
        public virtual Marker Marker { get; set; }


        public string UsedByResource { get; set; }
        public DateTime RecDate { get; set; }
        /// <summary>
        /// Must be non-null before SetVisibleInResource or SetInvisibleInResource, which enumerate
        /// it and, in SetVisibleInResource, may add to it.
        /// </summary>
        public virtual ICollection<Exam> Exams { get; set; }





        public Patient()
        {
            // Read here only, so changing the option later leaves existing patients, and their
            // ShallowCopy results, on the old setting.
            this.hasPatientCode1AsPrimaryKey = Globals.DbOptions.OptId1AsPrimaryKeyEnabled;
        }

        /// <summary>
        /// For Title "T", FirstName "F" and LastName "L" this gives "T F L"; without a title it
        /// gives "F L".
        /// </summary>
        public override string ToString()
        {
            // A null or empty Title is left out.
            return (!string.IsNullOrEmpty(this.Title) ? Title + " " : "") + FirstName + " " + LastName;
        }



        /// <summary>
        /// Clears UsedByResource on the first patient-marker file, across all exams, whose
        /// UsedByResource equals the resource's Description, and reports whether one was found;
        /// further matching files keep their value. Every exam's ExamFiles must be non-null, since
        /// SelectMany enumerates each one.
        /// </summary>
        public bool SetInvisibleInResource(Resource resource)
        {
            if (resource == null)
            {
                throw new ArgumentNullException("resource");
            }

            var examMarkerFiles = Exams.SelectMany(exam => exam.ExamFiles, (exam, file) => new {Exam = exam, ExamFile = file})
                                               .Where(t =>
                                                   {
                                                       if (!t.ExamFile.ExamFileType.IsPatientMarker())
                                                           return false;
                                                       if (t.ExamFile.UsedByResource != resource.Description)
                                                           return false;
                                                       return true;
                                                   });
            var markerFile = examMarkerFiles.Select(t => t.ExamFile).FirstOrDefault();
            if (markerFile == null)
                return false;

            // The file stays in its exam and only loses its link. For resource "A", a later
            // SetVisibleInResource finds no file tagged "A", so it adds a new exam with a new
            // marker rather than reusing this file.
            markerFile.UsedByResource = "";

            return true;
        }

        /// <summary>
        /// Ensures a patient-marker file tagged with the resource's Description exists, and returns
        /// true whenever it completes.
        /// </summary>
        public bool SetVisibleInResource(Resource resource)
        {
            if (resource == null)
            {
                throw new ArgumentNullException("resource");
            }

            ExamFile markerFile = null;


            var examMarkerFiles = Exams.SelectMany(exam => exam.ExamFiles, (exam, file) => new { exam, file })
                                         .Where(t => t.file.ExamFileType.IsPatientMarker());
            var markerExam =
                examMarkerFiles.Where(t => (t.file.UsedByResource == resource.Description))
                           .Select(t => t.exam).FirstOrDefault();
            // An exam that already holds a marker for this resource means the patient is already
            // visible; the lookup below finds that file and returns without changes.
            if (markerExam != null)
            {
                markerFile =
                    markerExam.ExamFiles.Where(t => (t.UsedByResource == resource.Description)).FirstOrDefault();
                if (markerFile != null) return true;
            }
            else
            {
                // With no such marker in any exam, a fresh exam is added to Exams to carry the new
                // marker file.
                markerExam = new Exam();
                this.Exams.Add(markerExam);
            }
            // The new file is tagged only by its type id, the one IsPatientMarker checks.
            markerFile = new ExamFile() {ExamFileTypeID = (int)ExamFileTypeId.PatMkr, UsedByResource = resource.Description};
            // The list is created only when the exam has none, so an existing list is kept.
            if (markerExam.ExamFiles == null)
                markerExam.ExamFiles = new List<ExamFile>();      
            markerExam.ExamFiles.Add(markerFile);

            return true;
        }


        public Patient ShallowCopy()
        {
            // MemberwiseClone copies field values, so Exams, City and the other references are
            // shared with the original, and the primary-key flag is copied rather than read again.
            return (Patient) this.MemberwiseClone();
        }

        #region IEquatable<Archive.Patient> Members

        /// <summary>
        /// With the option on, codes "P1" and "P1" match even if names differ, "P1" and "P2" do
        /// not, and "P1" against an empty code falls back to names and birth date.
        /// </summary>
        public bool Equals(Patient other)
        {
            //Check whether the compared object is null. 
            if (other == null) return false;

            // A null or empty code on either side falls through to the name and birth date check.
            if (this.hasPatientCode1AsPrimaryKey && !string.IsNullOrEmpty(this.PatientCode1) && !string.IsNullOrEmpty(other.PatientCode1))
            {
                return this.PatientCode1 == other.PatientCode1;
            }

            //Check whether the Names equal.
            if (FirstName != other.FirstName)
                return false;

            //Check whether the Last names equal.
            if (LastName != other.LastName) return false;

            //Check whether the Birth dates equal.
            if (this.BirthDate != other.BirthDate) return false;            

            return true;
        }

        #endregion

        public override bool Equals(object obj)
        {
            // Null or a non-Patient object gives false; anything else goes to the typed Equals.
            Patient patientObj = obj as Patient;

            if (patientObj == null) 
                return false;
            else 
                return Equals(patientObj);
        }

        /// <summary>
        /// Hashes names and birth date. With the option on, Equals matches by PatientCode1 or, when
        /// a code is missing, by names, so only one hash for all patients agrees with it.
        /// </summary>
        public override int GetHashCode()
        {
            // With the option off the result is ((17*23 + hash(FirstName))*23 + hash(LastName))*23
            // + hash(BirthDate), where a null name skips its step.
            int hashCode = 17;

            if (this.hasPatientCode1AsPrimaryKey)
                return hashCode;
            if (FirstName != null)
                hashCode = hashCode * 23 + FirstName.GetHashCode();
            if (LastName != null)
                hashCode = hashCode * 23 + LastName.GetHashCode();
            hashCode = hashCode * 23 + BirthDate.GetHashCode();
            return hashCode;
        }
    }
}
