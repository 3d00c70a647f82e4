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
    /// Репозиторий для работы с государствами
    /// </summary>
    [System.Obsolete]
    public class CountryRepository : IRepository<Country>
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
        public CountryRepository(ArchiveContext archiveContext)
        {
            // The context is kept but never disposed here, so its lifetime belongs to whoever
            // created it; a null context is not checked and fails only on first use.
            this._archiveContext = archiveContext;
        }

        #region IArchiveRepository implementation

        /// <summary>
        /// Добавление страны в оперативное хранилище
        /// </summary>
        /// <param name="country">Добавляемая страна</param>
        public Country Add(Country country)
        {
            // Add only marks the country as Added in the context; nothing reaches the database
            // until the caller saves the context.
            var countryCreated = this._archiveContext.Countries.Add(country);

            return countryCreated;
        }

        /// <summary>
        /// Запрос всех стран оперативного хранилища
        /// </summary>
        /// <returns>Список всех стран оперативного хранилища</returns>
        public List<Country> GetAll()
        {
            // Loads every row and tracks each one in the context, so cost grows with the table
            // size.
            return this._archiveContext.Countries.ToList();
        }

        /// <summary>
        /// Запрос страны по ID
        /// </summary>
        /// <param name="ID">ID желаемой страны</param>
        /// <returns>Запрошенная страна</returns>
        public Country GetByID(long ID)
        {
            // Always queries the database, even when the country is already tracked; returns null
            // when no row has this ID.
            return this._archiveContext.Countries.Where(country => country.ID == ID).FirstOrDefault();
        }

        /// <summary>
        /// Обновление страны
        /// </summary>
        /// <param name="country">Обновляемая страна</param>
        public void Update(Country country)
        {
            // The entity is attached (if detached) in the Modified state, so saving updates the
            // existing row.
            this._archiveContext.Entry(country).State = EntityState.Modified;
        }

        /// <summary>
        /// Удаление страны
        /// </summary>
        /// <param name="country">Удаляемая страна</param>
        public void Remove(Country country)
        {
            // The country must be tracked by this context; removal is carried out only when the
            // context is saved.
            this._archiveContext.Countries.Remove(country);
        }

        #region Blocking methods

        /// <summary>
        /// Выполняет запрос выборки стран по указанному выражению
        /// </summary>
        /// <param name="filter">Выражение, по которому необходимо осуществить идентификацию стран</param>
        /// <returns>Список стран, соответствующих выражению filter</returns>
        public IEnumerable<Country> Find(Expression<System.Func<Country, bool>> filter)
        {
            // The result is a deferred query; it runs each time it is enumerated and needs the
            // context to still be open then.
            return filter == null ? _archiveContext.Countries : _archiveContext.Countries.Where(filter);
        }

        #endregion

        #endregion
    }
}
