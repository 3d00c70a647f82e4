#region usings

using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Zendeza.Domain.Core.Archive;

#endregion

namespace Zendeza.Data.Archive
{
    /// <summary>
    /// Репозиторий для работы с исследованиями
    /// </summary>
    [System.Obsolete]
    public class ExamRepository : GenericRepository<Exam>, IExamRepository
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
        public ExamRepository(ArchiveContext archiveContext)
            : base(archiveContext)
        {
            // The base constructor has already null-checked the context, so this copy is never
            // null.
            this._archiveContext = archiveContext;
        }

        #region IArchiveRepository implementation

        /// <summary>
        /// Добавление исследования в оперативное хранилище
        /// </summary>
        /// <param name="exam">Добавляемое исследование</param>
        public Exam Add(Exam exam)
        {
            var examCreated = this._archiveContext.Exams.Add(exam);

            return examCreated;
        }

        /// <summary>
        /// Запрос всех исследований оперативного хранилища
        /// </summary>
        /// <returns>Список всех исследований</returns>
        public List<Exam> GetAll()
        {
            return this._archiveContext.Exams.ToList();
        }

        /// <summary>
        /// Запрос исследования по ID
        /// </summary>
        /// <param name="ID">ID исследования</param>
        /// <returns>Запрошенное исследование</returns>
        public Exam GetByID(long ID)
        {
            // Queries the database directly instead of using the base Find, so exams that are
            // tracked but unsaved are not returned.
            var exam = this._archiveContext.Exams.Where(examination => examination.ID == ID).FirstOrDefault();

            return exam;
        }

        /// <summary>
        /// Обновление исследования
        /// </summary>
        /// <param name="exam">Обновляемое исследование</param>
        public void Update(Exam exam)
        {

        }

        /// <summary>
        /// Удаление исследования
        /// </summary>
        /// <param name="exam">Удаляемое исследование</param>
        public void Remove(Exam exam)
        {
            this._archiveContext.Exams.Remove(exam);
        }

        #region Blocking methods

        /// <summary>
        /// Выполняет запрос выборки исследований по указанному выражению
        /// </summary>
        /// <param name="filter">Выражение, по которому необходимо осуществить идентификацию исследований</param>
        /// <returns>Список исследований, соответствующих выражению filter</returns>
        public IEnumerable<Exam> Find(Expression<System.Func<Exam, bool>> filter)
        {
            // Returns a deferred query, unlike the base Find, which returns a materialised list.
            return filter == null ? _archiveContext.Exams : _archiveContext.Exams.Where(filter);
        }

        #endregion

        /// <summary>
        /// Метод возвращает отсоединённое исследование
        /// </summary>
        /// <param name="where">Значение, определейщее выборку</param>
        /// <param name="navigationProperties">Свойства, определящие областиь возврата объекта</param>
        /// <returns>Объект, соответствующий заданным параметра, ко торый возврщаются методом</returns>
        public Exam GetExamDetached(System.Func<Exam, bool> where, params System.Linq.Expressions.Expression<System.Func<Exam, object>>[] navigationProperties)
        {
            // Every call throws NotImplementedException.
            throw new NotImplementedException();
        }

        #endregion
    }
}
