#region usings

using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Zendeza.Domain.Core.Archive;

#endregion

namespace Zendeza.Data.Archive
{
    /// <summary>
    /// Репозиторий для работы с ананимными данными врачей и техников
    /// </summary>
    [System.Obsolete]
    public class DoctorTechnicianRepository : IRepository<DoctorTechnician>
    {
        #region Fields

        /// <summary>
        /// Контекст архива КТ и КД
        /// </summary>
        private readonly ArchiveContext _archiveContext;

        #endregion

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        /// <param name="archiveContext">Контекст электронного медицинского архива</param>
        public DoctorTechnicianRepository(ArchiveContext archiveContext)
        {
            // The context is shared with the caller and not checked for null; any failure shows up
            // at the first call that uses it.
            this._archiveContext = archiveContext;
        }

        #region IArchiveRepository implementation

        /// <summary>
        /// Добавление анонимных данных врача или техника в оперативное хранилище
        /// </summary>
        /// <param name="doctorTechnican">Добавляемые анонимные данные врача или техника</param>
        public DoctorTechnician Add(DoctorTechnician doctorTechnican)
        {
            // The record is only marked Added; the insert happens when the caller saves the
            // context, and the returned object is the same instance that was passed in.
            var doctorTechnicanCreated = this._archiveContext.DoctorTechnicians.Add(doctorTechnican);

            return doctorTechnicanCreated;
        }

        /// <summary>
        /// Запрос всех медперсонала оперативного хранилища
        /// </summary>
        /// <returns>Список всех анонимных данных врачей и техников</returns>
        public List<DoctorTechnician> GetAll()
        {
            // Materialises the whole table and every row stays tracked by the context, so large
            // tables cost memory for the context's lifetime.
            return this._archiveContext.DoctorTechnicians.ToList();
        }

        /// <summary>
        /// Запрос анонимных данных врача или техника по ID
        /// </summary>
        /// <param name="ID">ID анонимнх данных врача или техника</param>
        /// <returns>Запрошенные анонимные данные доктора или техника</returns>
        public DoctorTechnician GetByID(long ID)
        {
            // Looks in the database rather than the local cache, and returns null when no record
            // has this ID.
            var doctorTechnican = this._archiveContext.DoctorTechnicians.Where(doctorTech => doctorTech.ID == ID).FirstOrDefault();

            return doctorTechnican;
        }

        /// <summary>
        /// Обновление анонимных данных врача или техника
        /// </summary>
        /// <param name="doctorTechnican">Обновляемые данные врача или техника</param>
        public void Update(DoctorTechnician doctorTechnican)
        {
            // Marks the record as Modified, so on save the stored row takes its values.
            this._archiveContext.Entry(doctorTechnican).State = EntityState.Modified;
        }

        /// <summary>
        /// Удаление анонимных данных врача или техника
        /// </summary>
        /// <param name="doctorTechnican">Удаляемые данные врача или техника</param>
        public void Remove(DoctorTechnician doctorTechnican)
        {
            // Expects a record tracked by this context; the delete is issued only on save.
            this._archiveContext.DoctorTechnicians.Remove(doctorTechnican);
        }

        #region Blocking methods

        /// <summary>
        /// Выполняет запрос выборки данных врачей и техников по указанному выражению
        /// </summary>
        /// <param name="filter">Выражение, по которому необходимо осуществить идентификацию данных врачей и техников</param>
        /// <returns>Список данных врачей и техников, соответствующих выражению filter</returns>
        public IEnumerable<DoctorTechnician> Find(Expression<System.Func<DoctorTechnician, bool>> filter)
        {
            // A null filter returns the whole set; either way the query is deferred and runs
            // against the database on each enumeration.
            return filter == null ? _archiveContext.DoctorTechnicians : _archiveContext.DoctorTechnicians.Where(filter);
        }

        #endregion

        #endregion
    }
}
