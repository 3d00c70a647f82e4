/*
 * Models one stored file of an exam and answers where it lives and whether it can be moved.
 * IsInResource matches the file to a resource by its UsedByResource text, and GetFileFullPath
 * joins the resource root with PathLocal. IsFileIoLocked, CanPerformMoveTo and CanPerformCopyTo
 * probe the file system at that joined path. GetModifiedLocalPathFromInternalID builds a renamed
 * path under the owning exam's folder, reading through Exam for that folder and, for Persyst
 * files, for the EEG file whose ID they take. Equals and GetHashCode compare recording metadata,
 * not IDs, storage or most paths, so Exam.Equals can pair files across two copies of an exam.
 */
using Common.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zendeza.Domain.Core.Archive.Types;

namespace Zendeza.Domain.Core.Archive
{
    /// <summary>
    /// ExamFile table.
    /// </summary>
    public class ExamFile : IEquatable<ExamFile>
    {
        private static readonly ILog m_Log = LogManager.GetCurrentClassLogger();

        private int m_id;
        private int m_ExamID;
        private Exam m_Exam;
        /// <summary>
        /// Nullable because a file may have no storage row; none of the resource checks here
        /// consult Storage or StorageID.
        /// </summary>
        private Nullable<int> m_StorageID;
        private Storage m_Storage;
        private bool m_Primary;
        private int m_ExamFileTypeID;
        private ExamFileType m_ExamFileType;
        private DateTime m_date;
        private int m_TechnicianID;
        private DoctorTechnician m_Technician;
        private int m_DoctorID;
        private DoctorTechnician m_Doctor;
        private int m_ReqDoctorID;
        private DoctorTechnician m_ReqDoctor;
        private int m_HospitalDepartmentID;
        private HospitalDepartment m_HospitalDepartment;
        private int m_Duration;
        private string m_PathLocal;
        private string m_PathArchive;
        private DateTime m_FileDateLastModify;
        private int m_FileLen;
        private string m_Comment;
        /// <summary>
        /// Holds the Description of the resource the file sits on; IsInResource needs it non-empty
        /// and equal to Resource.Description character for character.
        /// </summary>
        private string m_UsedByResource;

        public int ID
        {
            get { return m_id; }
            set { m_id = value; }
        }
        public int ExamID
        {
            get { return m_ExamID; }
            set { m_ExamID = value; }
        }
        public virtual Exam Exam
        {
            get { return m_Exam; }
            set { m_Exam = value; }
        }
        public Nullable<int> StorageID
        {
            get { return m_StorageID; }
            set { m_StorageID = value; }
        }
        public virtual Storage Storage
        {
            get { return m_Storage; }
            set { m_Storage = value; }
        }

        public bool Primary
        {
            get { return m_Primary; }
            set { m_Primary = value; }
        }
        public int ExamFileTypeID
        {
            get { return m_ExamFileTypeID; }
            set { m_ExamFileTypeID = value; }
        }
        public virtual ExamFileType ExamFileType
        {
            get { return m_ExamFileType; }
            set { m_ExamFileType = value; }
        }
        public DateTime Date
        {
            get { return m_date; }
            set { m_date = value; }
        }
        public int TechnicianID
        {
            get { return m_TechnicianID; }
            set { m_TechnicianID = value; }
        }
        public virtual DoctorTechnician Technician
        {
            get { return m_Technician; }
            set { m_Technician = value; }
        }
        public int DoctorID
        {
            get { return m_DoctorID; }
            set { m_DoctorID = value; }
        }
        public virtual DoctorTechnician Doctor
        {
            get { return m_Doctor; }
            set { m_Doctor = value; }
        }
        public int ReqDoctorID
        {
            get { return m_ReqDoctorID; }
            set { m_ReqDoctorID = value; }
        }
        public virtual DoctorTechnician ReqDoctor
        {
            get { return m_ReqDoctor; }
            set { m_ReqDoctor = value; }
        }
        public int HospitalDepartmentID
        {
            get { return m_HospitalDepartmentID; }
            set { m_HospitalDepartmentID = value; }
        }
        public virtual HospitalDepartment HospitalDepartment
        {
            get { return m_HospitalDepartment; }
            set { m_HospitalDepartment = value; }
        }

        public int Duration
        {
            get { return m_Duration; }
            set { m_Duration = value; }
        }
        public string PathLocal
        {
            get { return m_PathLocal; }
            set { m_PathLocal = value; }
        }
        public string PathArchive
        {
            get { return m_PathArchive; }
            set { m_PathArchive = value; }
        }
        public DateTime FileDateLastModify
        {
            get { return m_FileDateLastModify; }
            set { m_FileDateLastModify = value; }
        }
        public int FileLen
        {
            get { return m_FileLen; }
            set { m_FileLen = value; }
        }
        public string Comment
        {
            get { return m_Comment; }
            set { m_Comment = value; }
        }
        public string UsedByResource
        {
            get { return m_UsedByResource; }
            set { m_UsedByResource = value; }
        }

        /// <summary>
        /// Date and FileDateLastModify come from a single DateTime.Now read, so they start equal.
        /// The person and department IDs get fixed defaults, while ExamID, ExamFileTypeID and
        /// StorageID keep 0 or null and every navigation object stays null.
        /// </summary>
        public ExamFile()
        {
            Comment = "";
            Primary = false;
            Date = DateTime.Now;
            FileDateLastModify = Date;
            Duration = 0;
            PathArchive = "";
            PathLocal = "";
            DoctorID = 17;
            ReqDoctorID = 17;
            TechnicianID = 17;
            HospitalDepartmentID = 8;
            FileLen = 0;
            UsedByResource = "";
        }

        /// <summary>
        /// Get full path of exam file
        /// </summary>
        /// <param name="resourcePath"></param>
        /// <returns></returns>
        public string GetFileFullPath(string resourcePath)
        {
            m_Log.TraceFormat("Recupero full path del file {0}/{1}",
                resourcePath,
                this.PathLocal);

            // The resource path is validated before PathLocal, so when both are empty the caller
            // sees the ArgumentException about the resource.
            if (String.IsNullOrEmpty(resourcePath))
            {
                throw new ArgumentException("Error (4) File resource path is nullOrEmpty");
            }

            if (String.IsNullOrEmpty(this.PathLocal))
            {
                throw new NotImplementedException("Error (5) ExamPath local is null");
            }

            // If PathLocal is rooted, Path.Combine returns it unchanged and ignores resourcePath.
            // Otherwise R with TwRemExams\Patient_42\X_57.ext gives
            // R\TwRemExams\Patient_42\X_57.ext.
            return System.IO.Path.Combine(resourcePath, this.PathLocal);
        }

        public string GetFileFullPath(Resource resource)
        {
            // Unlike Exam.GetExamFullPath, this overload rejects a null resource with
            // ArgumentNullException before reading PathResource.
            if (resource == null) throw new ArgumentNullException("resource");
            return GetFileFullPath(resource.PathResource);
        }

        public bool IsInResource(Resource resource)
        {
            // Missing or empty input throws instead of returning false, so callers such as
            // CanTransfer and CanPerformCopyTo see an exception for incomplete records rather than
            // a no.
            if (resource == null) throw new ArgumentNullException("resource");
            if (String.IsNullOrEmpty(resource.Description)) { throw new ArgumentException("Error (6) resource description missed"); }
            if (String.IsNullOrEmpty(this.PathLocal)) { throw new ArgumentException("Error (7) file exampath is required"); }
            if (String.IsNullOrEmpty(this.UsedByResource)) { throw new ArgumentException("Error (8) file not contain information about portal"); }

            //INFO: Use ExamFile.UsedByResource Property To verify Resource Presence.
            //ATTENZIONE: non usare file.Storage.Description perchè la join con la tabella storage sarà sempre non trovata perchè il dato visto il continuo switch potrebbe essere sempre rigiradato tra gli storage.
            bool result = (this.UsedByResource == resource.Description);
            m_Log.TraceFormat("Verifica se exam file è allocato in resource:[{0}] {1} -> [{2}]=>[{3}]",
                result,
                PathLocal,
                UsedByResource,
                resource.Description);

            // The match is an ordinal, case-sensitive string comparison; a file used by Portal A
            // does not match a resource described as portal a.
            return result;
        }

        public bool IsFileIoLocked(Resource resource)
        {
            // Starts empty so the log below still has a value when GetFileFullPath itself throws
            // before a path is known.
            string fileToCheck = string.Empty;

            // Opening ReadWrite with FileShare.None succeeds only when no other handle is open,
            // and the empty using block releases the file at once. Every exception is read as
            // locked. That covers a missing file, denied access, a null resource and the
            // empty-path exceptions from GetFileFullPath, so true means the file could not be
            // opened exclusively.
            try
            {
                fileToCheck = GetFileFullPath(resource);

                System.IO.FileInfo file = new System.IO.FileInfo(fileToCheck);
                using (System.IO.FileStream stream = file.Open(System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None))
                {
                }
            }
            catch
            {
                m_Log.TraceFormat("{0} Verifica se exam file è allocato in resource: {1}", true, fileToCheck);
                return true;
            }

            m_Log.TraceFormat("{0} Verifica se exam file è allocato in resource: {1}", false, fileToCheck);
            return false;
        }

        /// <summary>
        /// Check if file can perform move operation.
        /// </summary>
        /// <param name="sourceResource"></param>
        /// <returns></returns>
        public bool CanPerformMoveTo(Resource sourceResource)
        {
            // sourceResource is dereferenced for this log before IsInResource's null check, so
            // null fails here with NullReferenceException.
            m_Log.TraceFormat("Inizio condizioni per eseguire operazioni di MOVE FILE ESAME su {0}", sourceResource.Description);

            // A file recorded on another resource is a plain false; incomplete data makes
            // IsInResource throw instead.
            if (IsInResource(sourceResource) == false)
            {
                return false;
            }

            // Throws ArgumentException when the resource has no PathResource and
            // NotImplementedException when PathLocal is empty.
            string resourceFilePath = GetFileFullPath(sourceResource);

            //Check if file exist.
            if (System.IO.File.Exists(resourceFilePath) == false)
            {
                // File.Exists also returns false for an invalid path or one the process cannot
                // access, so those cases end here too rather than throwing.
                m_Log.TraceFormat("{0} Verifica esistenza file esame: {1}", false, resourceFilePath);
                m_Log.ErrorFormat("Exam file[{0}] not found, attention maybe this operation has completed yet successful.", resourceFilePath);
                return false;
            }

            m_Log.TraceFormat("{0} Verifica esistenza file esame: {1}", true, resourceFilePath);

            return true;
        }

        /// <summary>
        /// Check if file can perform copy operation.
        /// </summary>
        /// <param name="sourceResource"></param>
        /// <returns></returns>
        public bool CanPerformCopyTo(Resource sourceResource)
        {
            // Runs the same three steps as CanPerformMoveTo (resource match, full path,
            // existence); only the log text differs.
            m_Log.TraceFormat("Inizio condizioni per eseguire operazioni di COPY FILE ESAME su {0}", sourceResource.Description);

            if (IsInResource(sourceResource) == false)
            {
                return false;
            }

            string resourceFilePath = GetFileFullPath(sourceResource);

            //Check if file exist.
            if (System.IO.File.Exists(resourceFilePath) == false)
            {
                m_Log.TraceFormat("{0} Verifica esistenza file esame: {1}", false, resourceFilePath);
                m_Log.ErrorFormat("Exam file {0} not found, move entire exam series.", resourceFilePath);
                return false;
            }

            m_Log.TraceFormat("{0} Verifica esistenza file esame: {1}", true, resourceFilePath);

            return true;
        }

        /// <summary>
        /// Second, we edit the result and change the extension with bytes.
        /// IntenalID prefix + BytesCounter files + extension
        /// </summary>
        /// <returns></returns>
        public string GetModifiedLocalPathFromInternalID()
        {
            m_Log.TraceFormat("Generazione nome file nuovo esame");

            // Si prende il relative della lettura ID e si usa come ID per il file.
            string examFolderRelative = string.Empty;

            // Si prendela folder dell'exame.
            string oldFileName = string.Empty;

            // Any failure in the steps below, such as a null Exam, a Persyst file in an exam with
            // no EEG files, or a file name the splice cannot handle, is logged and turned into one
            // InvalidOperationException.
            try
            {
                // Si tiene cmq una copia del nome originale inconrdendo in path completi di directory
                examFolderRelative = this.Exam.GetRelativePath();
                oldFileName = System.IO.Path.GetFileName(this.PathLocal);

                // Calcolo il prefisso per il filename che indica il tipo di file
                // Se è un file persiste il prefisso e si utilizza il primo file eeg dell'esame al posto del ID
                string prefix = string.Empty;
                int newInternalID;

                // Persyst files take the ID of the first EEG file of their exam in enumeration
                // order, not their own. First throws when the exam has no EEG files, and
                // ExamFileType must be loaded for its Prefix.
                if (this.IsPersystFile())
                {
                    ExamFile file = this.Exam.GetEegExamFiles().First();
                    newInternalID = file.ID;
                    prefix = this.ExamFileType.Prefix + "_";
                }
                else
                {
                    newInternalID = this.ID;
                    prefix = string.Empty;
                }

                // Sostiusco il vecchio con il nuovo id
                int start = oldFileName.IndexOf("_") + 1;
                // The text between the first underscore and the first dot is replaced by the new
                // ID. Example: X_123.ext with ID 57 has start 2 and end 5, so 123 is cut and 57
                // inserted, giving X_57.ext.
                int end = oldFileName.IndexOf(".");
                StringBuilder sb = new StringBuilder(oldFileName);
                // Without an underscore, start is 0 and the name is replaced from its beginning;
                // without a dot, end is -1 and Remove throws, which the catch below handles.
                sb.Remove(start, end - start);
                sb.Insert(start, newInternalID);

                // NewValue diventa:
                string newFileName = prefix + sb.ToString();
                // For a Persyst file with Prefix P the name becomes P_X_57.ext, and it is placed
                // under the exam's TwRemExams\Patient_<PatientID> folder.
                m_Log.TraceFormat("Path e nome nuovo file generato {0}, da path esame={1}, path file originale={2}",
                    newFileName,
                    examFolderRelative,
                    oldFileName);

                return System.IO.Path.Combine(examFolderRelative, newFileName);
            }
            catch (Exception ex)
            {
                m_Log.ErrorFormat("Fallita generazione nuovo nome file esame documento pecessando exam path={0}, filename={1}, error={2}",
                    examFolderRelative,
                    oldFileName,
                    ex.Message);

                // Only the original message reaches the log; the thrown exception carries a fixed
                // text and no inner exception.
                throw new InvalidOperationException("Error: setup file move failed.");
            }
        }

        public bool IsEeg()
        {
            // Classification uses only the numeric type ID, so ExamFileType need not be loaded;
            // three type IDs count as EEG.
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

        public bool IsPersystFile()
        {
            // Twelve Persyst type IDs qualify; such files are renamed after their exam's first EEG
            // file.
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

        public bool Equals(ExamFile other)
        {
            if (other == null) return false;

            // ID, ExamID, StorageID, UsedByResource and FileDateLastModify never take part, so the
            // same recording stored twice compares equal.
            if (this.Date != other.Date) return false;
            if (this.ExamFileTypeID != other.ExamFileTypeID) return false;
            if (this.Comment != other.Comment) return false;
            if (this.Duration != other.Duration) return false;
            // FileLen counts only when Duration is negative. Example: Duration 0 with lengths 100
            // and 200 still compares equal, while Duration -1 with those lengths does not.
            if (this.Duration < 0)
            {
                if (this.FileLen != other.FileLen)
                {
                    return false;
                }
            }
            // The related Technician, Doctor, ReqDoctor and HospitalDepartment are compared by
            // value; two null ones match.
            if (!Equals(this.Technician, other.Technician)) return false;
            if (!Equals(this.Doctor, other.Doctor)) return false;
            if (!Equals(this.ReqDoctor, other.ReqDoctor)) return false;
            if (!Equals(this.HospitalDepartment, other.HospitalDepartment)) return false;

            if (this.ExamFileTypeID == other.ExamFileTypeID)
            {
                // For these two types the path from the first backslash on must also match, which
                // ignores the leading segment; a path without one is compared whole.
                if (this.ExamFileTypeID == (int)ExamFileTypeId.PersystAr || this.ExamFileTypeID == (int)ExamFileTypeId.PersystRaw)
                {
                    // Only this side is tested for an empty string. A null path on this side, or a
                    // missing backslash or null path on either side, throws inside Substring or
                    // IndexOf and lands in the whole-path comparison below. Example: A\x.lay and
                    // B\x.lay both reduce to \x.lay and match.
                    try
                    {
                        if (this.PathLocal != string.Empty)
                        {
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
                        if (this.PathLocal != other.PathLocal || this.PathArchive != other.PathArchive) return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The as cast accepts subclasses too and returns false for any other type or null.
        /// </summary>
        public override bool Equals(Object obj)
        {
            var file = obj as ExamFile;

            if (file == null)
            {
                return false;
            }

            return Equals(file);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int result = 17;

                // The same 17 and 23 scheme as Exam.GetHashCode. Null references are skipped
                // rather than hashed, and the paths compared for the two Persyst types are left
                // out, which keeps equal files on equal hashes.
                result = (result * 23) + this.Date.GetHashCode();

                result = (result * 23) + this.ExamFileTypeID.GetHashCode();

                if (this.Comment != null)
                    result = (result * 23) + this.Comment.GetHashCode();

                result = (result * 23) + this.Duration.GetHashCode();
                // FileLen is hashed only when Duration is negative, as Equals compares it.
                if (this.Duration < 0)
                    result = (result * 23) + this.FileLen.GetHashCode();

                if (this.Technician != null)
                    result = (result * 23) + this.Technician.GetHashCode();

                if (this.Doctor != null)
                    result = (result * 23) + this.Doctor.GetHashCode();

                if (this.ReqDoctor != null)
                    result = (result * 23) + this.ReqDoctor.GetHashCode();

                if (this.HospitalDepartment != null)
                    result = (result * 23) + this.HospitalDepartment.GetHashCode();

                return result;
            }
        }
    }
}
