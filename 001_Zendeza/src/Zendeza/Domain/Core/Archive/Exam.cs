/*
 * Models an archived exam: a patient, a set of files, seven flags, a transfer lock, a marker and a
 * comment, plus checks that decide whether the exam can be moved off a resource. CanTransfer and
 * GetFilesCanPerformCopyTo hand each per-file decision to ExamFile. ExamFile in turn calls back
 * into GetRelativePath and GetEegExamFiles when it builds renamed paths. The transfer lock is only
 * a boolean that BackgroundTransferLock sets, BackgroundTransferUnlock clears and IsLocked reads
 * back. Equality is by value (flags, comment, patient, and files matched regardless of order) and
 * ignores ID, PatientID and MarkerID.
 */
using Common.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zendeza.Domain.Core.Archive
{
    /// <summary>
    /// Exam table.
    /// </summary>
    public class Exam : IEquatable<Exam>
    {
        private static readonly ILog m_Log = LogManager.GetCurrentClassLogger();

        private int m_id;
        private int m_PatientID;
        private Patient m_Patient;
        /// <summary>
        /// Not set by the constructor, so it stays null until assigned; CanTransfer, ToString, the
        /// file queries, ControlPrimary, Equals and GetHashCode all dereference it without a null
        /// check.
        /// </summary>
        private ICollection<ExamFile> m_ExamFiles;
        private string m_Code;
        private bool m_bFlag1;
        private bool m_bFlag2;
        private bool m_bFlag3;
        private bool m_bFlag4;
        private bool m_bFlag5;
        private bool m_bFlag6;
        private bool m_bFlag7;
        private bool m_bTransferLocked;
        private int m_MarkerID;
        private Marker m_Marker;
        private string m_Comment;


        public int ID
        {
            get { return m_id; }
            set { m_id = value; }
        }
        public int PatientID
        {
            get { return m_PatientID; }
            set { m_PatientID = value; }
        }
        public virtual Patient Patient
        {
            get { return m_Patient; }
            set { m_Patient = value; }
        }
        public virtual ICollection<ExamFile> ExamFiles
        {
            get { return m_ExamFiles; }
            set { m_ExamFiles = value; }
        }
        public string Code
        {
            get { return m_Code; }
            set { m_Code = value; }
        }
        public bool Flag1
        {
            get { return m_bFlag1; }
            set { m_bFlag1 = value; }
        }
        public bool Flag2
        {
            get { return m_bFlag2; }
            set { m_bFlag2 = value; }
        }
        public bool Flag3
        {
            get { return m_bFlag3; }
            set { m_bFlag3 = value; }
        }
        public bool Flag4
        {
            get { return m_bFlag4; }
            set { m_bFlag4 = value; }
        }
        public bool Flag5
        {
            get { return m_bFlag5; }
            set { m_bFlag5 = value; }
        }
        public bool Flag6
        {
            get { return m_bFlag6; }
            set { m_bFlag6 = value; }
        }
        public bool Flag7
        {
            get { return m_bFlag7; }
            set { m_bFlag7 = value; }
        }
        public bool TransferLocked
        {
            get { return m_bTransferLocked; }
            set { m_bTransferLocked = value; }
        }
        public int MarkerID
        {
            get { return m_MarkerID; }
            set { m_MarkerID = value; }
        }
        public virtual Marker Marker
        {
            get { return m_Marker; }
            set { m_Marker = value; }
        }
        public string Comment
        {
            get { return m_Comment; }
            set { m_Comment = value; }
        }

        /// <summary>
        /// Only scalar defaults are set here; Patient, Marker and ExamFiles stay null, and
        /// PatientID stays 0, which still yields a folder name in GetRelativePath.
        /// </summary>
        public Exam()
        {
            Code = "";
            Flag1 = false;
            Flag2 = false;
            Flag3 = false;
            Flag4 = false;
            Flag5 = false;
            Flag6 = false;
            Flag7 = false;
            TransferLocked = false;
            Comment = "";
            MarkerID = 3; //Unknown
        }

        /// <summary>
        /// Check locking process
        /// </summary>
        public bool IsLocked
        {
            get { return TransferLocked; }
        }

        /// <summary>
        /// Lock exam during transfer process
        /// </summary>
        public void BackgroundTransferLock()
        {
            TransferLocked = true;
        }

        /// <summary>
        /// Unlock exam for background transfer process
        /// </summary>
        public void BackgroundTransferUnlock()
        {
            TransferLocked = false;
        }

        /// <summary>
        /// Can start the transfer from resource
        /// </summary>
        /// <param name="resource">source resource</param>
        /// <returns>false if the exam is locked, has no files, has no files on the resource or a file is locked</returns>
        public bool CanTransfer(Resource resource)
        {
            // resource.Description is read for this log call before any null check, so a null
            // resource fails here with a NullReferenceException.
            m_Log.TraceFormat("Inizio verifica se Esame è transferibile: {0} da portale {1}", this, resource.Description);

            // The in-memory checks run first; the disk is touched only once the exam is unlocked,
            // has files and has at least one file on this resource.
            if (IsLocked == true)
            {
                m_Log.TraceFormat("(!) Esame è lucchettato");
                return false;
            }

            if (ExamFiles.Count == 0)
            {
                m_Log.TraceFormat("(!) Esame non ha nessun file associato");
                return false;
            }

            // A file counts as on the resource when its UsedByResource text matches
            // resource.Description. IsInResource throws ArgumentException rather than returning
            // false when a file lacks PathLocal or UsedByResource, and that exception leaves
            // CanTransfer unhandled.
            List<ExamFile> fileselect = new List<ExamFile>();
            // Get file in resource
            foreach (ExamFile file in ExamFiles)
            {
                if (file.IsInResource(resource) == true)
                {
                    fileselect.Add(file);
                }
            }
            if (fileselect.Count == 0)
            {
                m_Log.TraceFormat("(!) Esame non ha file su questo portale");
                return false;
            }

            // Check for file locks.
            foreach (ExamFile file in fileselect)
            {
                // Each candidate file must open exclusively on disk, and the first that cannot
                // ends the check. For example, with three files on the resource and the second
                // held open elsewhere, the result is false and the third is never opened. A file
                // missing from disk also counts as locked.
                if (file.IsFileIoLocked(resource))
                {
                    m_Log.TraceFormat("(!) File esame è bloccato per operazioni di I/O");
                    return false;
                }
            }

            m_Log.TraceFormat("Fine verifica se Esame è transferibile: {0}", this);
            return true;
        }

        /// <summary>
        /// Return basic info exam
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The date shown is the Date of whichever file enumerates first, not the earliest one;
            // with no files DateTime.MinValue is printed.
            DateTime minDate = DateTime.MinValue;
            if (ExamFiles.Count > 0)
            {
                minDate = ExamFiles.First().Date;
            }

            string info = string.Format("ID {0}, Patient: {1}, First File Date: {2}",
                ID.ToString(),
                Patient != null ? Patient.ToString() : "(null)",
                minDate.ToString());

            return info;
        }

        /// <summary>
        /// Check if file can perform copy operation.
        /// </summary>
        /// <param name="sourceResource"></param>
        /// <returns></returns>
        public List<ExamFile> GetFilesCanPerformCopyTo(Resource sourceResource)
        {
            // The result may be empty. A file is left out when it is on another resource or
            // missing from disk, while IsInResource exceptions for incomplete data propagate to
            // the caller.
            List<ExamFile> fileselect = new List<ExamFile>();
            // Get file in resource
            foreach (ExamFile file in ExamFiles)
            {
                if (file.CanPerformCopyTo(sourceResource) == true)
                {
                    fileselect.Add(file);
                }
            }
            return fileselect;
        }

        /// <summary>
        /// Return eeg files from exam file list
        /// </summary>
        /// <returns></returns>
        public List<ExamFile> GetEegExamFiles()
        {
            // IsEeg looks only at ExamFileTypeID, so this works even when the ExamFileType
            // navigation objects are not loaded.
            var eegFiles =
                from f
                in ExamFiles where f.IsEeg() == true select f;

            List<ExamFile> fileselect = eegFiles.ToList();
            return fileselect;
        }

        /// <summary>
        /// Get relative exam path
        /// </summary>
        /// <returns></returns>
        public string GetRelativePath()
        {
            //Level2
            string wFolder = @"TwRemExams";

            //Level3 - Patient identifier
            string wPatientFolder = "Patient_" + PatientID;

            // The path depends only on PatientID, so every exam of the same patient maps to one
            // folder. For example, PatientID 42 gives TwRemExams\Patient_42 on Windows.
            return System.IO.Path.Combine(
                wFolder,
                wPatientFolder);
        }

        /// <summary>
        /// Get directory name for patient exam from patient ID.
        /// </summary>
        /// <returns></returns>
        public string GetExamFullPath(string resourceFolder)
        {
            // Path.Combine puts the resource folder in front. A folder R gives
            // R\TwRemExams\Patient_42, and an empty folder leaves just the relative path.
            return System.IO.Path.Combine(resourceFolder, GetRelativePath());
        }

        public string GetExamFullPath(Resource resource)
        {
            // No null check here, so a null resource throws NullReferenceException on
            // PathResource.
            return GetExamFullPath(resource.PathResource);
        }

        /// <summary>
        /// Make the order file list and the first is primary.
        /// </summary>
        public void ControlPrimary()
        {
            // Every file needs its ExamFileType loaded for Priority. The query is deferred and
            // re-runs at each ToList, but it yields the same file objects each time, so the
            // Primary changes made through it stick.
            var fileselect = from f in ExamFiles
                             orderby f.ExamFileType.Priority, f.ID
                             select f;

            if (fileselect.ToList().Count == 0)
            {
                return;
            }

            // Controlla primo record primary
            if (fileselect.First().Primary == false)
            {
                // Forza primary sul primo record dall'alto.
                fileselect.First().Primary = true;
            }
            // Every file after the first in sorted order is cleared. Example: files (Priority 2,
            // ID 5), (1, 9), (1, 3) sort as IDs 3, 9, 5, so ID 3 becomes primary and 9 and 5 lose
            // the flag.
            for (int i = 1; i < fileselect.ToList().Count; i++)
            {
                fileselect.ToList()[i].Primary = false;
            }
        }

        public bool Equals(Exam other)
        {
            // this.Patient must be non-null or the Patient comparison below throws; a null Patient
            // on the other side is left to Patient.Equals.
            if (other == null) return false;
            if (this.Flag1 != other.Flag1) return false;
            if (this.Flag2 != other.Flag2) return false;
            if (this.Flag3 != other.Flag3) return false;
            if (this.Flag4 != other.Flag4) return false;
            if (this.Flag5 != other.Flag5) return false;
            if (this.Flag6 != other.Flag6) return false;
            if (this.Flag7 != other.Flag7) return false;
            if (this.Comment != other.Comment) return false;
            if (!this.Patient.Equals(other.Patient)) return false;

            // Files are matched by value, not by ID; with equal counts each file here must have an
            // equal partner in the other exam, and each file there one here.
            if (this.ExamFiles.Count != other.ExamFiles.Count) return false;
            foreach (var thisfile in this.ExamFiles)
            {
                ExamFile thatfile = other.ExamFiles.FirstOrDefault(t => thisfile.Equals(t));
                if (thatfile == null) return false;
            }
            if (other.ExamFiles.Any(thatfile => !this.ExamFiles.Any(thisfile => thatfile.Equals(thisfile)))) return false;
            return true;
        }

        public override bool Equals(Object obj)
        {
            var exam = obj as Exam;

            if (exam == null)
            {
                return false;
            }

            return Equals(exam);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int result = 17;

                // Each field is folded in as result*23 plus its hash, starting from 17; unchecked
                // lets the products wrap instead of throwing on overflow.
                result = (result * 23) + this.Flag1.GetHashCode();
                result = (result * 23) + this.Flag2.GetHashCode();
                result = (result * 23) + this.Flag3.GetHashCode();
                result = (result * 23) + this.Flag4.GetHashCode();
                result = (result * 23) + this.Flag5.GetHashCode();
                result = (result * 23) + this.Flag6.GetHashCode();
                result = (result * 23) + this.Flag7.GetHashCode();

                if (this.Patient != null)
                    result = (result * 23) + this.Patient.GetHashCode();

                if (this.Comment != null)
                    result = (result * 23) + this.Comment.GetHashCode();

                // Multiplying the file hashes makes this part independent of enumeration order, in
                // line with Equals matching files without regard to order.
                foreach (var file in ExamFiles)
                    result = (result * 23 * file.GetHashCode());


                return result;
            }
        }
    }
}
