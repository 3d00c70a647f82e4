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
    /// Репозиторий для работы с файлами исследований
    /// </summary>
    [System.Obsolete]
    public class ExamFileRepository : IRepository<ExamFile>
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
        public ExamFileRepository(ArchiveContext archiveContext)
        {
            // The context is neither null-checked nor disposed here; the caller owns it and must
            // keep it alive while the returned queries are used.
            this._archiveContext = archiveContext;
        }

        #region IArchiveRepository implementation

        /// <summary>
        /// Добавление файла исследованиия в оперативное хранилище
        /// </summary>
        /// <param name="examFile">Добавляемый файл исследования</param>
        public ExamFile Add(ExamFile examFile)
        {
            // Staged as Added only; the file record is written when the context is saved.
            var examFileCreated = this._archiveContext.ExamFiles.Add(examFile);

            return examFileCreated;
        }

        /// <summary>
        /// Запрос всех файлов исследований оперативного хранилища
        /// </summary>
        /// <returns>Список всех файлов исследований</returns>
        public List<ExamFile> GetAll()
        {
            // Pulls all file records into memory and tracks them in the context.
            return this._archiveContext.ExamFiles.ToList();
        }

        /// <summary>
        /// Запрос файла исследования по ID
        /// </summary>
        /// <param name="ID">ID файла исследовния</param>
        /// <returns>Запрошенный файл исследования</returns>
        public ExamFile GetByID(long ID)
        {
            // Returns null if no file has this ID; each call makes a round trip to the database.
            var examFile = this._archiveContext.ExamFiles.Where(file => file.ID == ID).FirstOrDefault();

            return examFile;
        }

        /// <summary>
        /// Обновление файла исследования
        /// </summary>
        /// <param name="examFile">Обновляемый файл исследования</param>
        public void Update(ExamFile examFile)
        {
            // Staged as Modified, so saving updates the existing row.
            this._archiveContext.Entry(examFile).State = EntityState.Modified;
        }

        /// <summary>
        /// Удаление файла исследования
        /// </summary>
        /// <param name="examFile">Удаляемый файл исследования</param>
        public void Remove(ExamFile examFile)
        {
            // The file record must be tracked by this context; removal happens on save.
            this._archiveContext.ExamFiles.Remove(examFile);
        }

        #region Blocking methods

        /// <summary>
        /// Выполняет запрос выборки файлов исследований по указанному выражению
        /// </summary>
        /// <param name="filter">Выражение, по которому необходимо осуществить идентификацию файлов исследований</param>
        /// <returns>Список файлов исследований, соответствующих выражению filter</returns>
        public IEnumerable<ExamFile> Find(Expression<System.Func<ExamFile, bool>> filter)
        {
            // Deferred query: it is not run until enumerated, and a null filter selects every
            // file.
            return filter == null ? _archiveContext.ExamFiles : _archiveContext.ExamFiles.Where(filter);
        }

        #endregion

        #endregion
    }
}
