using System;
using System.Linq;
using System.Linq.Expressions;

using Zendeza.Data.Archive;
using Zendeza.Data.BackgroundTransfer;
using Zendeza.Domain.Core.Archive;


namespace Zendeza.Services.Archive
{
    public static class ArchiveContextExtensions
    {
        /// <summary>
        /// Controlla se l'esame (compresi dati paziente) non e' gia' presente in archivio
        /// </summary>
        /// <param name="exam">esame da dcercare</param>
        /// <param name="archiveContext">archivio esami dove cercare</param>
        /// <returns>True se gia' presente in archivio</returns>
        public static bool IsEqualInArchive(this Exam exam, ArchiveContext archiveContext)
        {
            if (archiveContext == null)
                return false;

            // This lookup can write to the archive. Depending on the options, it may update and
            // save the stored patient's data before any exam is compared.
            var patient = archiveContext.GetEqualsPatient(exam.Patient);
            if (patient == null)
                return false;

            // Loading the list first makes Equals run in memory rather than in the database query.
            var res = archiveContext.Exams.Where(e => e.Patient.ID == patient.ID).ToList();
            var examFound = res.FirstOrDefault(e => e.Equals(exam));

            return examFound != default(Exam);
        }

        /// <summary>
        /// Verifica se l'esame gia' presente in archivio (confrontando le date e i riferimenti paziente)
        /// </summary>
        /// <param name="exam">esame da verificare</param>
        /// <param name="archiveContext">archivio esami</param>
        /// <returns><see cref="Exam"/> gia' in archivio</returns>
        public static Exam GetExamPresentInArchive(this Exam exam, ArchiveContext archiveContext)
        {
            if (archiveContext == null)
                return null;

            // The first file that matches decides the result. An exam with no files always gives
            // null.
            foreach (var examFile in exam.ExamFiles)
            {
                var patient = archiveContext.GetEqualsPatient(exam.Patient);

                // The patient does not depend on the file, so without a stored patient no file can
                // match.
                if (patient == null)
                    break;

                // Filtering by patient and date in the query keeps the in-memory Equals check to a
                // few rows.
                var res = archiveContext.ExamFiles.Where(e =>
                                e.Exam.Patient.ID == patient.ID &&
                                e.Date == examFile.Date
                        )
                        .ToList()
                        .FindAll(e => e.Equals(examFile));

                // A matching file is not enough. The owning exam must also have the same flags
                // and comment.
                var matchingFile = res.FirstOrDefault(e =>
                    e.Exam.Flag1 == exam.Flag1 &&
                    e.Exam.Flag2 == exam.Flag2 &&
                    e.Exam.Flag3 == exam.Flag3 &&
                    e.Exam.Flag4 == exam.Flag4 &&
                    e.Exam.Flag5 == exam.Flag5 &&
                    e.Exam.Flag6 == exam.Flag6 &&
                    e.Exam.Flag7 == exam.Flag7 &&
                    e.Exam.Comment == exam.Comment
                );

                if (matchingFile != null)
                    return matchingFile.Exam;
            }

            return null;
        }


        /// <summary>
        /// Ricerca utente nel database per RM; se trovato RM aggiorna dati E SALVA; se non trovato verifica se nome cognome e data sono gia' presenti
        /// affinche' si tratti dello stesso soggetto e aggiorna RM E SALVA
        /// </summary>
        /// <param name="archiveContext"></param>
        /// <param name="patient"></param>
        /// <returns>paziente trovato / aggiornato / aggiunto o null</returns>
        public static Patient GetEqualsPatient(this ArchiveContext archiveContext, Patient patient)
        {
            // A match by record code is used only when the option is on and the code is not empty.
            // Otherwise a read-only match by first name, last name and birth date is used, taking
            // the first hit.
            if (Globals.DbOptions.OptId1AsPrimaryKeyEnabled && !string.IsNullOrEmpty(patient.PatientCode1))
            {
                // Cerco il soggetto per RM, essendo univoco (PatientCode1)
                var patientFoundEnum = archiveContext.Patients.Where(p =>
                    p.PatientCode1 == patient.PatientCode1).ToList();

                if (patientFoundEnum.Count == 0)
                {
                    // Se non lo trovo cerco dati uguali Nome / Cognome / Dad. Se trovo allora aggiorno RM e dati anagrafici
                    patientFoundEnum = archiveContext.Patients.Where(p =>
                        p.PatientCode1 == string.Empty && p.FirstName == patient.FirstName &&
                        p.LastName == patient.LastName && p.BirthDate == patient.BirthDate).ToList();

                    // Zero or several matching patients give null, so a code is never assigned
                    // when the match is ambiguous.
                    if (patientFoundEnum.Count != 1)
                        return null;

                    // Aggiorno il paziente
                    var patientFound = patientFoundEnum.First();

                    patientFound.PatientCode1 = patient.PatientCode1;
                    patientFound.LastName = patient.LastName;
                    patientFound.FirstName = patient.FirstName;
                    patientFound.BirthDate = patient.BirthDate;

                    archiveContext.SaveChanges();

                    return patientFound;
                }
                else if (patientFoundEnum.Count == 1)
                {
                    // Aggiorno il paziente con Cognome, Nome e Dad.
                    var patientFound = patientFoundEnum.First();

                    patientFound.LastName = patient.LastName;
                    patientFound.FirstName = patient.FirstName;
                    patientFound.BirthDate = patient.BirthDate;

                    archiveContext.SaveChanges();

                    return patientFound;
                }

                // A record code is expected to be unique; duplicates stop the import instead of
                // picking one patient.
                throw new InvalidOperationException(
                    "Found more than one patient with the same PatientCode (RM)");
            }

            return archiveContext.Patients.Where(p =>
                p.FirstName == patient.FirstName && p.LastName == patient.LastName &&
                p.BirthDate == patient.BirthDate).FirstOrDefault();
        }
    }
}
