/*
 * Exposes the archive context's Patients set through the generic repository interface. Writes only
 * stage changes on the shared context, and reads query the set, so GetByID and Find see saved rows
 * rather than patients added but not yet saved.
 */
namespace Zendeza.Data.Archive
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Zendeza.Domain.Core.Archive;

    [Obsolete]
    public class PatientRepository : IRepository<Patient>
    {
        /// <summary>
        /// Set only in the constructor, and every method works through this one context, so changes
        /// staged here are saved together with anything else that context tracks.
        /// </summary>
        ArchiveContext _archiveContext;

        public PatientRepository(ArchiveContext archiveContext)
        {
            this._archiveContext = archiveContext;
        }

        /// <summary>
        /// The patient is only tracked as Added, and nothing is written until the context is saved.
        /// </summary>
        public Patient Add(Patient patient)
        {
            var created = this._archiveContext.Patients.Add(patient);
            return created;
        }

        public List<Patient> GetAll()
        {
            return this._archiveContext.Patients.ToList();
        }

        public Patient GetByID(long ID)
        {
            var foundPatient =
                this._archiveContext
                    .Patients
                        .Where(patient => patient.ID == ID)
                            .FirstOrDefault();

            return foundPatient;
        }

        public void Update(Patient patient)
        {
            // The patient is attached in the Modified state, so the next save issues an UPDATE for
            // this ID.
            this._archiveContext.Entry(patient).State = System.Data.Entity.EntityState.Modified;
        }

        public void Remove(Patient patient)
        {
            this._archiveContext.Patients.Remove(patient);
        }

        /// <summary>
        /// Passing null yields the whole Patients set. A non-null filter is translated into the
        /// database query, so it may use only expressions the provider can translate.
        /// </summary>
        public IEnumerable<Patient> Find(Expression<Func<Patient, bool>> filter)
        {
            if (filter == null)
            {
                return this._archiveContext.Patients;
            }
            else
            {
                return this._archiveContext.Patients.Where(filter);
            }
        }
    }
}
