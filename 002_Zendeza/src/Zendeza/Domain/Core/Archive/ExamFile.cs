/*
 * Models one stored file of an exam and answers file-system questions about it relative to a
 * resource root. A file belongs to a resource when its UsedByResource text equals the resource's
 * Description, and its location on disk is the resource's PathResource joined with PathLocal. The
 * move and copy checks combine that membership test with File.Exists, while IsFileIoLocked probes
 * the file by opening it exclusively. GetModifiedLocalPathFromInternalID rewrites the number in
 * the file name from an ID, borrowing the first EEG file's ID through the parent Exam for Persyst
 * types. Equality compares descriptive fields and, for two Persyst types, the path tails.
 */
using Common.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Zendeza.Domain.Core.Archive.Types;

namespace Zendeza.Domain.Core.Archive
{
    public class ExamFile : IEquatable<ExamFile>
    {
        #region Properties
        public int ID { get; set; }
        public int ExamID { get; set; }
        public virtual Exam Exam { get; set; }

        public int? StorageID { get; set; }
        public virtual Storage Storage { get; set; }

        /// <summary>
        /// Kept true on a single file per exam by Exam.ControlPrimary; the constructor starts it
        /// false.
        /// </summary>
        public bool Primary { get; set; }

        public int ExamFileTypeID { get; set; }
        public virtual ExamFileType ExamFileType { get; set; }

        public DateTime Date { get; set; }

        public int TechnicianID { get; set; }
        public virtual DoctorTechnician Technician { get; set; }
        
        public int DoctorID { get; set; }
        public virtual DoctorTechnician Doctor { get; set; }

        public int ReqDoctorID { get; set; }
        public virtual DoctorTechnician ReqDoctor { get; set; }

        public int HospitalDepartmentID { get; set; }
        public virtual HospitalDepartment HospitalDepartment { get; set; }

        public int Duration { get; set; }

        public string PathLocal { get; set; }
        public string PathArchive { get; set; }

        public DateTime FileDateLastModify { get; set; }
        public int FileLen { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// IsInResource matches it against Resource.Description with exact, case-sensitive string
        /// equality; empty text makes that check throw.
        /// </summary>
        public string UsedByResource { get; set; }
        #endregion

        /// <summary>
        /// Numeric keys get fixed defaults and strings start empty rather than null; PathLocal
        /// starts empty, so GetFileFullPath throws until it is set.
        /// </summary>
        public ExamFile()
        {
            this.Comment = "";
            this.Primary = false;
            this.Date = DateTime.Now;
            // Reuses the Date value, so both timestamps start at the same instant instead of
            // coming from two clock reads.
            this.FileDateLastModify = this.Date;

            this.Duration = 0;
            this.PathArchive = "";
            this.PathLocal = "";
            this.DoctorID = 17;
            this.ReqDoctorID = 17;
            this.TechnicianID = 17;
            this.HospitalDepartmentID = 8;

            this.FileLen = 0;
            this.UsedByResource = "";
        }

        #region Files helpers

        private static readonly ILog log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Return the filename of ExamFile
        /// </summary>
        /// <param name="resourcePath">resource path where find file</param>
        /// <returns></returns>
        public string GetFileFullPath(string resourcePath)
        {
            // The trace is written before the arguments are checked, so it may log an empty path.
            log.TraceFormat("Ottengo il path completo del file..:{0}\\{1}", resourcePath, this.PathLocal);
            if (String.IsNullOrEmpty(resourcePath))
            {
                throw new ArgumentException("Parametro resourcePath non corretto o null");
            }
            if (String.IsNullOrEmpty(this.PathLocal))
            {
                throw new NotImplementedException("Exam.PathLocal non gestito qua, perchè l'esame non è ancora stato fissatto);");
            }
            // Example: D:\Archive with PathLocal Data\Patient\P5\X.7.eeg gives
            // D:\Archive\Data\Patient\P5\X.7.eeg; if PathLocal were rooted, Path.Combine would
            // return it and drop resourcePath.
            return Path.Combine(resourcePath, this.PathLocal);
        }

        /// <summary>
        /// Return the filename of ExamFile
        /// </summary>
        /// <param name="resource">Resource where find file</param>
        /// <returns></returns>
        public string GetFileFullPath(Resource resource)
        {
            if (resource == null)
            {
                throw new ArgumentNullException("resource");
            }

            // Delegates with PathResource as the root, so the string overload's checks and
            // exceptions apply.
            return this.GetFileFullPath(resource.PathResource);
        }

        /// <summary>
        /// Checks if a file belongs to a resource
        /// </summary>
        /// <param name="resource">Resource to search into</param>
        /// <returns></returns>
        public bool IsInResource(Resource resource)
        {
            if (resource == null)
            {
                throw new ArgumentNullException("resource");
            }
            
            if (String.IsNullOrEmpty(resource.Description))
            {
                throw new ArgumentException("resource.Description");
            }

            if (String.IsNullOrEmpty(this.PathLocal))
            {
                throw new ArgumentException("ExamFile.PathLocal");
            }

            if (String.IsNullOrEmpty(this.UsedByResource))
            {
                throw new ArgumentException("ExamFile.UsedByResource");
            }

            // Membership rests only on this string match; PathLocal is checked and logged but not
            // compared.
            bool isIn = UsedByResource == resource.Description;
            log.TraceFormat("isIn='{0}'={2}== '{3}'; this.PathLocal='{1}';"
                , isIn, this.PathLocal, this.UsedByResource, resource.Description);

            return isIn;
        }

        /// <summary>
        /// Checks if the file is locked
        /// </summary>
        /// <param name="resource">Resource where file is</param>
        /// <returns>False if not locked</returns>
        public bool IsFileIoLocked(Resource resource)
        {
            // Treats the file as locked when it cannot be opened for read and write with no
            // sharing; any exception counts, including a missing file or a path GetFileFullPath
            // refuses to build, so true does not always mean another process holds the file.
            string examFileName = string.Empty;
            FileStream stream = null;

            try
            {
                examFileName = this.GetFileFullPath(resource);

                FileInfo file = new FileInfo(examFileName);
                // FileShare.None fails if another handle is open on the file, which makes this
                // open a lock probe.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (Exception)
            {
                log.TraceFormat("Il file {1} è bloccato: {0}", true, examFileName);

                return true;
            }
            finally
            {
                // Runs after both the success path and the return in the catch, so the probe does
                // not leave the file open.
                if (stream != null)
                {
                    stream.Close();
                }
            }

            log.TraceFormat("Il file {1} è bloccato: {0}", false, examFileName);

            //file is not locked
            return false;
        }

        /// <summary>
        /// Checks if the file is ready to be moved to the destination resource
        /// </summary>
        /// <param name="sourceResource">Resource where the file is</param>
        /// <returns>True if the file can be moved</returns>
        public bool CanPerformMoveTo(Resource sourceResource)
        {
            // sourceResource must be non-null, since Description is read here before IsInResource
            // checks it.
            log.TraceFormat("Controllo se il Examfile può essere trasferito verso {0}", sourceResource.Description);
            
            // A file marked for another resource is refused quietly; only a file missing on disk
            // is logged as an error.
            if (!this.IsInResource(sourceResource))
            {
                return false;
            }

            string examFileName = this.GetFileFullPath(sourceResource);
            // File.Exists returns false rather than throwing for a malformed or inaccessible path,
            // so such files are reported as missing.
            if (!File.Exists(examFileName))
            {
                log.TraceFormat("Il file [{1}] esiste: {0}", false, examFileName);
                log.ErrorFormat("Il file [{0}] non esiste...", examFileName);
                return false;
            }

            log.TraceFormat("Il file [{1}] esiste: {0}", true, examFileName);
            return true;
        }

        /// <summary>
        /// Checks if the file is ready to be copied to the destination resource
        /// </summary>
        /// <param name="sourceResource">Resource where the file is</param>
        /// <returns>True if the file can be copied</returns>
        public bool CanPerformCopyTo(Resource sourceResource)
        {
            // Applies the same two checks as CanPerformMoveTo, membership by UsedByResource and
            // then existence on disk; only the log text differs.
            log.TraceFormat("Controllo se il Examfile può essere copiato su {0}", sourceResource.Description);

            if (!this.IsInResource(sourceResource))
            {
                return false;
            }

            string examFileName = this.GetFileFullPath(sourceResource);
            if (!File.Exists(examFileName))
            {
                log.TraceFormat("Il file da copiare [{1}] esiste: {0}", false, examFileName);
                log.ErrorFormat("Il file CPT [{0}] non esiste...", examFileName);
                return false;
            }

            log.TraceFormat("Il file da copiare [{1}] esiste: {0}", true, examFileName);
            return true;
        }

        /// <summary>
        /// Change the localname of the file using the internalID
        /// Example *El1. or *Ex123654.
        /// </summary>
        /// <returns></returns>
        public string GetModifiedLocalPathFromInternalID()
        {
            // Rebuilds PathLocal inside the exam's folder with a new number in the file name.
            // Example: a PathLocal ending in X.42.eeg, ID 7, PatientID 5 and a non-Persyst type
            // give Data\Patient\P5\X.7.eeg, because the text between the first dot and the first
            // ".e" is replaced.
            log.TraceFormat("Inizio procedura di creazione nuovo PathLocal");
            
            string examRelativePath = string.Empty;
            string oldFileNameFromOldPathLocal = string.Empty;
            try
            {
                // Exam must be loaded; its relative path replaces whatever folder the old
                // PathLocal had.
                examRelativePath = this.Exam.GetRelativePath();
                oldFileNameFromOldPathLocal = Path.GetFileName(this.PathLocal);

                int newInternalID;
                string prefix = string.Empty;
                // if the examfile is a Persyst file, then get first eegexamfile id, otherwise take this examfile id
                if (this.IsPersystFile())
                {
                    // Persyst files take the ID of the exam's first EEG file; with no EEG file
                    // First() throws, and the catch turns that into InvalidOperationException.
                    newInternalID = this.Exam.GetEegExamFiles().First().ID;
                    prefix = this.ExamFileType.Prefix + ".";
                }
                else
                {
                    newInternalID = this.ID;
                    prefix = string.Empty;
                }

                // In X.42.eeg the first dot is at 1, so firstDigitAfterDot is 2, and ".e" starts
                // at 4.
                int firstDigitAfterDot = oldFileNameFromOldPathLocal.IndexOf(".") + 1;
                int lastDotCharIndex = oldFileNameFromOldPathLocal.IndexOf(".e");

                StringBuilder newFilname = new StringBuilder(oldFileNameFromOldPathLocal);
                // Removes 4 - 2 = 2 characters ("42") and inserts the ID there, giving X.7.eeg; a
                // name without ".e", or with ".e" at the first dot, gives a negative count and
                // throws.
                newFilname.Remove(firstDigitAfterDot, lastDotCharIndex - firstDigitAfterDot);
                newFilname.Insert(firstDigitAfterDot, newInternalID);
                
                // For Persyst files the type's Prefix and a dot go in front; with Prefix Q the
                // name becomes Q.X.7.eeg.
                string newFileName = prefix + newFilname.ToString();
                log.TraceFormat("Nuovo PathLocal:{0} composto con {1} e {2}", newFileName, examRelativePath, oldFileNameFromOldPathLocal);

                string newPathLocal = Path.Combine(examRelativePath, newFileName);
                return newPathLocal;
            }
            catch (Exception ex)
            {
                // Any failure above, from a null Exam to a malformed name, ends here; only
                // ex.Message is logged, and the thrown exception carries a fixed text.
                log.ErrorFormat("Errore durante la creazione del nuovo PathLocal [{0}] con filename [{1}]. Motivo: {2}", 
                    examRelativePath, oldFileNameFromOldPathLocal, ex.Message);
                throw new InvalidOperationException("Impossibile creare il path. Contatta servizio clienti Zendeza.");
            }
        }
        #endregion

        /// <summary>
        /// Restituisce un risultato vero se il tipo di esame è EEG
        /// </summary>
        /// <returns></returns>
        public bool IsEeg()
        {
            // Reads ExamFileTypeID rather than the ExamFileType navigation, so it works without
            // that object loaded; three type IDs count as EEG.
            switch (this.ExamFileTypeID)
            {
                case (int)ExamFileTypeId.EegTrace:
                case (int)ExamFileTypeId.Weeg:
                case (int)ExamFileTypeId.Ambulatory:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Restituisce un risultato vero se il tipo di esame è PViewer
        /// </summary>
        /// <returns></returns>
        public bool IsPersystFile()
        {
            // Twelve type IDs count as Persyst; GetModifiedLocalPathFromInternalID uses this to
            // choose between this file's ID and the first EEG file's ID.
            switch (this.ExamFileTypeID)
            {
                case (int)ExamFileTypeId.PersystLay:
                case (int)ExamFileTypeId.PersystAr:
                case (int)ExamFileTypeId.PersystRaw:
                case (int)ExamFileTypeId.PersystAf1:
                case (int)ExamFileTypeId.PersystAf2:
                case (int)ExamFileTypeId.PersystMmx:
                case (int)ExamFileTypeId.PersystIndx:
                case (int)ExamFileTypeId.PersystMg2NtfXml:
                case (int)ExamFileTypeId.PersystMg2Xml:
                case (int)ExamFileTypeId.PersystMg2:
                case (int)ExamFileTypeId.PersystSd4:
                case (int)ExamFileTypeId.PersystPreset:
                    return true;
                default:
                    return false;
            }
        }

        #region Equals and Hash
        /// <summary>
        /// Compares Date, type, Comment, Duration, Technician, Doctor, ReqDoctor and
        /// HospitalDepartment, FileLen when Duration is negative, and path tails for two Persyst
        /// types; ID, ExamID, Primary, StorageID, UsedByResource and FileDateLastModify are
        /// ignored, so records differing only in those fields are equal.
        /// </summary>
        public bool Equals(ExamFile other)
        {
            if (other == null)
                return false;
            
            if (this.Date != other.Date)
                return false;

            if (this.ExamFileTypeID != other.ExamFileTypeID)
                return false;

            if (this.Comment != other.Comment)
                return false;

            if (this.Duration != other.Duration)
                return false;
            
            // Example: Duration -1 with FileLen 100 against 200 is unequal, while Duration 30 with
            // the same lengths is equal.
            if (this.Duration < 0)
            {
                if (this.FileLen != other.FileLen)
                    return false;
            }
            
            // These four navigation properties are compared by value; two null ones match.
            if (!Equals(this.Technician, other.Technician))
                return false;

            if (!Equals(this.Doctor, other.Doctor))
                return false;

            if (!Equals(this.ReqDoctor, other.ReqDoctor))
                return false;

            if (!Equals(this.HospitalDepartment, other.HospitalDepartment))
                return false;

            if (this.ExamFileTypeID == other.ExamFileTypeID)
            {
                if (this.ExamFileTypeID == (int)ExamFileTypeId.PersystAr
                    || this.ExamFileTypeID == (int)ExamFileTypeId.PersystRaw)
                {
                    // A path without a backslash, or a null path on other, throws inside the try;
                    // the paths are then compared whole.
                    try
                    {
                        if (this.PathLocal != string.Empty)
                        {
                            // Only the part from the first backslash on is compared:
                            // Data\Patient\P5\X.7.eeg and Other\Patient\P5\X.7.eeg match because
                            // both tails are \Patient\P5\X.7.eeg; an empty path on this side skips
                            // its comparison.
                            if (this.PathLocal.Substring(this.PathLocal.IndexOf(@"\")) != other.PathLocal.Substring(other.PathLocal.IndexOf(@"\")))
                                return false;
                        }

                        if (this.PathArchive != string.Empty)
                        {
                            if (this.PathArchive.Substring(this.PathArchive.IndexOf(@"\")) != other.PathArchive.Substring(other.PathArchive.IndexOf(@"\")))
                                return false;
                        }
                    }
                    catch (Exception)
                    {
                        if (this.PathLocal != other.PathLocal || this.PathArchive != other.PathArchive)
                            return false;
                    }
                }
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            // A null or non-ExamFile argument yields false; otherwise the typed overload decides.
            ExamFile e = obj as ExamFile;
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
                // Hashes the fields Equals always compares and leaves out the paths, which Equals
                // compares only for some types, so equal files get equal hashes; a null navigation
                // property adds nothing, in line with two nulls comparing equal.
                int hash = 17;

                hash = hash * 23 + this.Date.GetHashCode();
                hash = hash * 23 + this.ExamFileTypeID.GetHashCode();
                
                if (this.Comment != null)
                {
                    hash = hash * 23 + this.Comment.GetHashCode();
                }

                hash = hash * 23 + this.Duration.GetHashCode();
                // FileLen counts only when Duration is negative, as in Equals.
                if (this.Duration < 0)
                {
                    hash = hash * 23 + this.FileLen.GetHashCode();
                }

                if (this.Technician != null)
                {
                    hash = hash * 23 + this.Technician.GetHashCode();
                }

                if (this.Doctor != null)
                {
                    hash = hash * 23 + this.Doctor.GetHashCode();
                }

                if (this.ReqDoctor != null)
                {
                    hash = hash * 23 + this.ReqDoctor.GetHashCode();
                }

                if (this.HospitalDepartment != null)
                {
                    hash = hash * 23 + this.HospitalDepartment.GetHashCode();
                }

                return hash;
            }
        }
        #endregion
    }
}
