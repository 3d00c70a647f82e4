/*
 * Models one archived exam of a patient and decides whether it may be transferred from a storage
 * resource. The exam owns a collection of ExamFile records. CanTransfer first checks its own lock
 * flag, then keeps the files whose UsedByResource matches the resource, and asks each of them
 * whether its file on disk can be opened exclusively. Path helpers build the exam folder under a
 * resource root from PatientID, and ControlPrimary leaves a single file marked primary. Equality
 * is by value over flags, comment, patient and files rather than by ID, and the hash code draws on
 * the same fields.
 */
using Common.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Xml.XPath;

namespace Zendeza.Domain.Core.Archive
{
    public class Exam : IEquatable<Exam>
    {
        public int ID { get; set; }
        
        public int PatientID { get; set; }
        public virtual Patient Patient { get; set; }

        public virtual ICollection<ExamFile> ExamFiles { get; set; }

        public string Code { get; set; }

        public bool Flag1 { get; set; }
        public bool Flag2 { get; set; }
        public bool Flag3 { get; set; }
        public bool Flag4 { get; set; }
        public bool Flag5 { get; set; }
        public bool Flag6 { get; set; }
        public bool Flag7 { get; set; }
        /// <summary>
        /// Backing flag for IsLocked, set and cleared by BackgroundTransferLock and
        /// BackgroundTransferUnlock; while it is true, CanTransfer returns false before any file is
        /// inspected.
        /// </summary>
        public bool IsTransferLocked { get; set; }

        public int MarkerID { get; set; }
        public virtual Marker Marker { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// Strings start empty rather than null and every flag starts false, so a new exam is
        /// unlocked; ExamFiles is not assigned here, yet CanTransfer, ToString, ControlPrimary,
        /// Equals and GetHashCode may each read it.
        /// </summary>
        public Exam()
        {
            this.Code = "";
            this.Flag1 = false;
            this.Flag2 = false;
            this.Flag3 = false;
            this.Flag4 = false;
            this.Flag5 = false;
            this.Flag6 = false;
            this.Flag7 = false;
            this.IsTransferLocked = false;
            this.Comment = "";
            this.MarkerID = 3;
        }

        #region Lock functions

        private static readonly ILog log = LogManager.GetCurrentClassLogger();

        
        public bool IsLocked
        {
            get { return this.IsTransferLocked; }
        }

         /// <summary>
         /// Lock the exam during a background transfer operation
         /// </summary>
        public void BackgroundTransferLock()
        {
            // The flag is a plain bool, not a counter: two locks followed by one unlock leave the
            // exam unlocked.
            this.IsTransferLocked = true;
        }

        /// <summary>
        /// Unlock the exam after a background transfer operation
        /// </summary>
        public void BackgroundTransferUnlock()
        {
            this.IsTransferLocked = false;
        }

        /// <summary>
        /// Returns true only when the exam is not locked, has files, has at least one file marked
        /// as used by this resource, and none of those files is held open; the checks run in that
        /// order and stop at the first failure. resource must be non-null, since its Description is
        /// read first.
        /// </summary>
        public bool CanTransfer(Resource resource)
        {
            log.TraceFormat("{0}: Controllo se è possibile effettuare operazion suIl'esame su {1}", this, resource.Description);
            // Exam LOCKED ?
            if (this.IsLocked)
            {
                log.TraceFormat("L'esame è già lockato");
                return false;
            }

            // Look if Contains ExamFiles
            if (this.ExamFiles.Count == 0)
            {
                log.TraceFormat("L'esame non ha files da processare");
                return false;
            }

            // Select files in resource
            List<ExamFile> examFilesInResource = new List<Domain.Core.Archive.ExamFile>();
            // IsInResource throws instead of returning false when a file has an empty PathLocal or
            // UsedByResource, so one incomplete file makes CanTransfer throw.
            foreach (ExamFile examFile in this.ExamFiles)
            {
                if (examFile.IsInResource(resource))
                {
                    examFilesInResource.Add(examFile);
                }
            }
            if (examFilesInResource.Count == 0)
            {
                log.TraceFormat("L'esame non ha files in {0}", resource.Description);
                return false;
            }

            // Check for Locked files
            foreach (ExamFile examFile in examFilesInResource)
            {
                // Only files on this resource are probed; the first one that cannot be opened
                // exclusively, or whose path cannot be built, stops the check.
                if (examFile.IsFileIoLocked(resource))
                {
                    log.TraceFormat("Si è verificato un errrore: Exam Locked");
                    return false;
                }
            }

            log.TraceFormat("{0}: Operazione abilitata", this);
            return true; // OK allow operation
        }

        #endregion

        public override string ToString()
        {
            // With no files the date shown is DateTime.MinValue; otherwise it is the Date of
            // whichever file the collection yields first, not the earliest.
            DateTime date = DateTime.MinValue;
            if (this.ExamFiles.Count > 0)
                date = this.ExamFiles.First().Date;
            String mess = String.Format("[Esame {0}, Paziente {1} su data {2}]",
                this.ID.ToString(),
                (this.Patient != null ? this.Patient.ToString() : "BONO]"),
                date.ToString());
            return mess;
        }

        /// <summary>
        /// Read ExamFile Where can perform CopyTo
        /// </summary>
        /// <param name="sourceResource"></param>
        /// <returns>return empty List if no files can be copied</returns>
        public List<ExamFile> GetFilesCanPerformCopyTo(Resource sourceResource)
        {
            // Keeps collection order; a file qualifies when it is marked as used by sourceResource
            // and exists on disk under that resource's root, and an incomplete file makes
            // IsInResource throw rather than being skipped.
            List<ExamFile> returnList = new List<ExamFile>();

            foreach (ExamFile examFile in this.ExamFiles)
            {
                if (examFile.CanPerformCopyTo(sourceResource))
                {
                    returnList.Add(examFile);
                }
            }

            return returnList;
        }

        #region EEG
        /// <summary>
        /// Return all ExamFiles Where IsEeg
        /// </summary>
        /// <returns></returns>
        public List<ExamFile> GetEegExamFiles()
        {
            // Filters on ExamFileTypeID into a new list each call;
            // ExamFile.GetModifiedLocalPathFromInternalID uses the first entry's ID, so collection
            // order decides which EEG file lends its ID to Persyst files.
            List<ExamFile> eegExamFiles = this.ExamFiles.Where(e => e.IsEeg()).ToList();

            return eegExamFiles;
        }
        #endregion

        #region Path
        /// <summary>
        /// Return the relative path into resource to the Exam
        /// </summary>
        /// <returns></returns>
        public string GetRelativePath()
        {
            // Example: PatientID 5 gives Data\Patient\P5 on Windows; the folder depends only on
            // the patient, so exams of the same patient share it.
            string relativePath = @"Data\Patient";
            string patientFolder = @"P" + this.PatientID;
            return System.IO.Path.Combine(relativePath, patientFolder);
        }

        /// <summary>
        /// Return the fullpath of Exam in Resource
        /// </summary>
        /// <param name="resourceFolder"></param>
        /// <returns></returns>
        public string GetExamFullPath(string resourceFolder)
        {
            // Example: resourceFolder D:\Archive and PatientID 5 give D:\Archive\Data\Patient\P5.
            string fullPath = System.IO.Path.Combine(resourceFolder, this.GetRelativePath());
            return fullPath;
        }

        public string GetExamFullPath(Resource resource)
        {
            return this.GetExamFullPath(resource.PathResource);
        }
        #endregion

        /// <summary>
        /// Controlla che solo il primo degli esami sia settato primary
        /// </summary>
        public void ControlPrimary()
        {
            // Sorts by file type Priority with ties broken by ID, so every file needs ExamFileType
            // loaded; example: files (ID 9, priority 2), (ID 12, priority 1), (ID 4, priority 1)
            // sort as 4, 12, 9, and file 4 becomes primary.
            List<ExamFile> allExamFiles = this.ExamFiles.OrderBy(e => e.ExamFileType.Priority).ThenBy(e => e.ID).ToList();

            if (allExamFiles.Count == 0)
            {
                return;
            }
            
            // check prima settato
            if (!allExamFiles.First().Primary)
            {
                allExamFiles.First().Primary = true;
            }

            // gli altri sono tutti non primary
            for (int i = 1; i < allExamFiles.Count; ++i)
            {
                allExamFiles[i].Primary = false;
            }
        }

        #region Equals and Hash
        /// <summary>
        /// ID, Code, MarkerID and IsTransferLocked are not compared, so a locked and an unlocked
        /// copy of the same exam are equal; this.Patient must be non-null once the flag and comment
        /// checks pass.
        /// </summary>
        public bool Equals(Exam other)
        {
            if (other == null)
                return false;

            if (this.Flag1 != other.Flag1)
                return false;

            if (this.Flag2 != other.Flag2)
                return false;

            if (this.Flag3 != other.Flag3)
                return false;

            if (this.Flag4 != other.Flag4)
                return false;

            if (this.Flag5 != other.Flag5)
                return false;

            if (this.Flag6 != other.Flag6)
                return false;

            if (this.Flag7 != other.Flag7)
                return false;

            if (this.Comment != other.Comment)
                return false;

            if (!this.Patient.Equals(other.Patient))
                return false;

            // Counts must match, then every file here must have an equal file in other and every
            // file there one here. Files are compared by content, not by ID.
            if (this.ExamFiles.Count != other.ExamFiles.Count)
                return false;

            foreach (ExamFile ef1 in this.ExamFiles)
            {
                // if an exam file from the current exam is not found in the other exam then the exams differ
                var ef1Found = other.ExamFiles.FirstOrDefault(ef2 => ef1.Equals(ef2));
                if (ef1Found == null)
                {
                    return false;
                }
            }

            // Reverse direction: catches a file in other that matches nothing here.
            if (other.ExamFiles.Any(ef2 => !this.ExamFiles.Any(ef1 => ef2.Equals(ef1))))
                return false;

            return true;
        }

        public override bool Equals(object obj)
        {
            Exam e = obj as Exam;
            if (e == null)
            {
                return false;
            }

            return this.Equals(e);
        }

        public override int GetHashCode()
        {
            unchecked // allow numeric over flow
            {
                // Mixes in the fields Equals compares, skipping a null Patient or Comment; ID is
                // left out, as in Equals.
                int hash = 17;

                hash = hash * 23 + this.Flag1.GetHashCode();
                hash = hash * 23 + this.Flag2.GetHashCode();
                hash = hash * 23 + this.Flag3.GetHashCode();
                hash = hash * 23 + this.Flag4.GetHashCode();
                hash = hash * 23 + this.Flag5.GetHashCode();
                hash = hash * 23 + this.Flag6.GetHashCode();
                hash = hash * 23 + this.Flag7.GetHashCode();

                if (this.Patient != null)
                {
                    hash = hash * 23 + this.Patient.GetHashCode();
                }

                if (this.Comment != null)
                {
                    hash = hash * 23 + this.Comment.GetHashCode();
                }

                foreach (ExamFile ef in this.ExamFiles)
                {
                    hash = hash * 23 * ef.GetHashCode();
                }

                return hash;
            }
        }
        #endregion
    }
}
