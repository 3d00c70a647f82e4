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
    /// Репозиторий для работы с отделениями больницы
    /// </summary>
    [System.Obsolete]
    public class HospitalDepartmentRepository : IRepository<HospitalDepartment>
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
        public HospitalDepartmentRepository(ArchiveContext archiveContext)
        {
            // The context is not null-checked here; it belongs to the caller, who must keep it
            // alive.
            this._archiveContext = archiveContext;
        }

        #region IArchiveRepository implementation

        /// <summary>
        /// Добавление  анонимных данных отделения больницы в оперативное хранилище
        /// </summary>
        /// <param name="hospitalDepartment">Добавляемые анонимные данные отделения больницы</param>
        public HospitalDepartment Add(HospitalDepartment hospitalDepartment)
        {
            // Staged as Added; the department is inserted when the context is saved.
            var hospitalDepartmentCreated = this._archiveContext.HospitalDepartments.Add(hospitalDepartment);

            return hospitalDepartmentCreated;
        }

        /// <summary>
        /// Запрос всех отделений больницы оперативного хранилища
        /// </summary>
        /// <returns>Список всех анонимных данных отделений больниц</returns>
        public List<HospitalDepartment> GetAll()
        {
            // Loads and tracks every department.
            return this._archiveContext.HospitalDepartments.ToList();
        }

        /// <summary>
        /// Запрос анонимных данных отделения больницы по ID
        /// </summary>
        /// <param name="ID">ID данных отделения больницы</param>
        /// <returns>Запрошенные данные отделения больницы</returns>
        public HospitalDepartment GetByID(long ID)
        {
            // Returns null for an unknown ID; each call goes to the database.
            var hospitalDepartment = this._archiveContext.HospitalDepartments.Where(hospitalDep => hospitalDep.ID == ID).FirstOrDefault();

            return hospitalDepartment;
        }

        /// <summary>
        /// Обновление анонимных данных отделения больницы
        /// </summary>
        /// <param name="hospitalDepartment">Обновляемые данные отделения больницы</param>
        public void Update(HospitalDepartment hospitalDepartment)
        {
            // Staged as Modified, so saving updates the existing row.
            this._archiveContext.Entry(hospitalDepartment).State = EntityState.Modified;
        }

        /// <summary>
        /// Удаление анонимных данных больницы
        /// </summary>
        /// <param name="hospitalDepartment">Удаляемые данные отделения больницы</param>
        public void Remove(HospitalDepartment hospitalDepartment)
        {
            // The department must be tracked by this context; the delete happens on save.
            this._archiveContext.HospitalDepartments.Remove(hospitalDepartment);
        }

        #region Blocking methods

        /// <summary>
        /// Выполняет запрос выборки отделения больницы по указанному выражению
        /// </summary>
        /// <param name="filter">Выражение, по которому необходимо осуществить идентификацию данных отделения больницы</param>
        /// <returns>Список отделений больниц, соответствующих выражению filter</returns>
        public IEnumerable<HospitalDepartment> Find(Expression<System.Func<HospitalDepartment, bool>> filter)
        {
            // Deferred query; a null filter selects all departments, and the query runs when it is
            // enumerated.
            return filter == null ? _archiveContext.HospitalDepartments : _archiveContext.HospitalDepartments.Where(filter);
        }

        #endregion

        #endregion
    }
}
