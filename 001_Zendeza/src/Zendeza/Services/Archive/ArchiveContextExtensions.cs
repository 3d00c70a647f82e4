using System;
using System.Linq;
using Zendeza.Data.BackgroundTransfer;
using Zendeza.Data.Archive;
using Zendeza.Domain.Core.Archive;

namespace Zendeza.Services.Archive
{
    public static class ArchiveContextExtensions
    {
        /// <summary>Определяет, что в архиве данный exam уже существует.
        /// Перед этим экспортируются все пациенты, которые эквивалетны (уже существуют) пациенту данного exam.
        /// </summary>
        /// <param name="exam"></param>
        /// <param name="archiveContext"></param>
        /// <returns></returns>
        public static bool IsEqualInArchive(this Exam exam, ArchiveContext archiveContext)
        {
            if (archiveContext == null)
                return false;
            var patient = GetEqualsPatient(archiveContext, exam.Patient);
            if (patient == null)
                return false;
            // Exams are narrowed to the matched archive patient first, then compared with
            // Exam.Equals in memory, so equality is judged only among that patient's exams.
            var exams = archiveContext.Exams.Where(t => t.Patient.ID == patient.ID).ToList();
            var result = exams.FirstOrDefault(t => t.Equals(exam));
            return result != null;
        }

        /// <summary>Позволяет получить экземпляр пациента из архива, эквивалетного переданному. 
        /// Вернет null, если такого пациента еще нет в архиве.
        /// Если несколько пациентов эквивалетны данному, то в архиве должен быть только 1 такой пациент. При этом 
        /// у него обновится код пациента, фамилия, имя и дата рождения.
        /// </summary>
        /// <param name="archiveContext"></param>
        /// <param name="patient"></param>
        /// <returns></returns>
        public static Patient GetEqualsPatient(this ArchiveContext archiveContext, Patient patient)
        {
            // With the option on and a non-empty code, PatientCode1 is the identity; otherwise
            // matching falls back to first name, last name and birth date only.
            if (Globals.DbOptions.OptId1AsPrimaryKeyEnabled && !string.IsNullOrEmpty(patient.PatientCode1))
            {
                var patients = archiveContext.Patients.Where(t => t.PatientCode1 == patient.PatientCode1).ToList();
                if (patients.Count == 0)
                {
                    // An archive patient with no code is adopted only when exactly one matches by
                    // name and birth date; zero or several matches return null, so nothing is
                    // merged ambiguously.
                    patients = archiveContext.Patients.Where(t => t.PatientCode1 == string.Empty && t.FirstName == patient.FirstName && t.LastName == patient.LastName && t.BirthDate == patient.BirthDate).ToList();
                    if (patients.Count != 1)
                        return null;
                    var result = patients.First();
                    // The adopted patient takes the incoming code and details and is saved at
                    // once, so later lookups find it by code.
                    result.PatientCode1 = patient.PatientCode1;
                    result.LastName = patient.LastName;
                    result.FirstName = patient.FirstName;
                    result.BirthDate = patient.BirthDate;
                    archiveContext.SaveChanges();
                    return result;
                }
                else if (patients.Count == 1)
                {
                    var result = patients.First();
                    result.LastName = patient.LastName;
                    result.FirstName = patient.FirstName;
                    result.BirthDate = patient.BirthDate;
                    archiveContext.SaveChanges();
                    return result;
                }
                else
                    throw new InvalidOperationException("На данный момент невозможно манипулировать идентификацией пациента. Возникла проблема с параметрами пациента.");
            }

            // Several patients with the same name and birth date yield whichever comes first; no
            // uniqueness is enforced on this path.
            return archiveContext.Patients.Where(t => t.FirstName == patient.FirstName && t.LastName == patient.LastName && t.BirthDate == patient.BirthDate).FirstOrDefault();
        }

        /// <summary>Возвращает исследование, файл которого присутствует в данном архиве. 
        /// Это позволяет определить, что данный файл не надо возвращать обратно и определяет папку, в которую надо его добавить
        /// Критерии равенства: для одного patient совпадают дата записи файла и идентификация исследования в файле
        /// </summary>
        /// <param name="exam"></param>
        /// <param name="archiveContext"></param>
        /// <returns></returns>
        public static Exam GetExamPresentInArchive(this Exam exam, ArchiveContext archiveContext)
        {
            if (archiveContext == null)
                return null;
            //  идем по всем файлам в исследовании
            foreach (var examFile in exam.ExamFiles)
            {
                // The patient lookup does not depend on the file, yet runs and may save on every
                // pass; an unknown patient ends the search for all files.
                var patient = GetEqualsPatient(archiveContext, exam.Patient);
                if (patient == null)
                    return null;
                //  ищем все файлы исследований переданного пациента с идентичной datetime до мс
                var sameDateFiles = archiveContext.ExamFiles.Where(t => t.Exam.Patient.ID == patient.ID && t.Date == examFile.Date).ToList();
                //  наденим совпадение файла с точностью до мс
                var equalFiles = sameDateFiles.FindAll(t => t.Equals(examFile));
                // A file match counts only when the owning exam also has the same seven flags and
                // comment; the first file that qualifies decides the returned exam.
                var result = equalFiles.FirstOrDefault(t => t.Exam.Flag1 == exam.Flag1 && t.Exam.Flag2 == exam.Flag2 && t.Exam.Flag3 == exam.Flag3 && t.Exam.Flag4 == exam.Flag4 && t.Exam.Flag5 == exam.Flag5 && t.Exam.Flag6 == exam.Flag6 && t.Exam.Flag7 == exam.Flag7 && t.Exam.Comment == exam.Comment);
                if (result != null)
                    return result.Exam;
            }
            return null;
        }
    }
}
