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
    /// Репозиторий для работы с типами файлов
    /// </summary>
    public class ExamFileTypeRepository : IRepository<ExamFileType>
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
        public ExamFileTypeRepository(ArchiveContext archiveContext)
        {
            // Unlike the other concrete repositories this class is not marked obsolete; the
            // context is still not null-checked.
            this._archiveContext = archiveContext;
        }

        #region IArchiveRepository implementation

        /// <summary>
        /// Добавление типа файлов в оперативное хранилище
        /// </summary>
        /// <param name="examFileType">Добавляемый тип файлов</param>
        public ExamFileType Add(ExamFileType examFileType)
        {
            // Staged as Added only; the file type is inserted when the context is saved.
            var examFileTypeCreated = this._archiveContext.ExamFileTypes.Add(examFileType);

            return examFileTypeCreated;
        }

        /// <summary>
        /// Запрос всех типов файлов оперативного хранилища
        /// </summary>
        /// <returns>Список всех типов файлов</returns>
        public List<ExamFileType> GetAll()
        {
            // Loads and tracks every file type.
            return this._archiveContext.ExamFileTypes.ToList();
        }

        /// <summary>
        /// Запрос типа файлов по ID
        /// </summary>
        /// <param name="ID">ID желаемого типа файлов</param>
        /// <returns>Запрошенный тип файлов</returns>
        public ExamFileType GetByID(long ID)
        {
            // Returns null when no file type has this ID; the database is always queried.
            var examFileType = this._archiveContext.ExamFileTypes.Where(fileType => fileType.ID == ID).FirstOrDefault();

            return examFileType;
        }

        /// <summary>
        /// Обновление типа файлов
        /// </summary>
        /// <param name="examFileType">Обновляемый тип файлов</param>
        public void Update(ExamFileType examFileType)
        {
            // Staged as Modified, so saving updates the existing row.
            this._archiveContext.Entry(examFileType).State = EntityState.Modified;
        }

        /// <summary>
        /// Удаление типа файлов архива
        /// </summary>
        /// <param name="examFileType">Удаляемый тип файлов</param>
        public void Remove(ExamFileType examFileType)
        {
            // Works only on a file type tracked by this context; the delete is applied on save.
            this._archiveContext.ExamFileTypes.Remove(examFileType);
        }

        #region Blocking methods

        /// <summary>
        /// Выполняет запрос выборки типов файлов архива по указанному выражению
        /// </summary>
        /// <param name="filter">Выражение, по которому необходимо осуществить типов файлов архива</param>
        /// <returns>Список типов файлов, соответствующих выражению filter</returns>
        public IEnumerable<ExamFileType> Find(Expression<System.Func<ExamFileType, bool>> filter)
        {
            // Returns a deferred query that needs the context to be alive when enumerated; a null
            // filter yields every type.
            return filter == null ? _archiveContext.ExamFileTypes : _archiveContext.ExamFileTypes.Where(filter);
        }

        #endregion

        #endregion
    }
}
