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
    /// Базовый репозиторий для работы с объектами T, инкапсулирующий возможности обработки базы данных
    /// </summary>
    /// <typeparam name="T">Тип объекта, для которого будет создаваться репозиторий</typeparam>
    public class GenericDetachedRepository<T> : GenericRepository<T>, IDetachedRepository<T> where T : class
    {
        #region Fields

        /// <summary>
        /// Контекст архива
        /// </summary>
        private readonly ArchiveContext _archiveContext;
        /// <summary>
        /// ДШ
        /// </summary>
        protected readonly DbSet<T> dbSet;

        #endregion

        #region Constructor

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        /// <param name="archiveContext">Контекст ДШ</param>
        public GenericDetachedRepository(ArchiveContext archiveContext) : base(archiveContext)
        {
            //Проверка инжекции
            if (archiveContext == null)
                throw new System.ArgumentNullException("Контекст БД is null");

            //Сохранение параметров
            this._archiveContext = archiveContext;
            // Holds the same set as the base entitySet but as the concrete DbSet type.
            this.dbSet = archiveContext.Set<T>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Возвращает отсоединённый список объектов
        /// </summary>
        /// <param name="navigationProperties">Области данных, возвращаемые с объектом</param>
        /// <returns>Список объектов</returns>
        public virtual IList<T> GetAllDetached(params Expression<System.Func<T, object>>[] navigationProperties)
        {
            // Each navigation property is added as an Include, so related data is loaded in the
            // same query.
            IQueryable<T> query = dbSet;
            //Проверка параметров фильтрации
            foreach (Expression<System.Func<T, object>> navigationProperty in navigationProperties) 
                query = query.Include(navigationProperty);

            //Выполнение запроса
            return query.AsNoTracking().ToList();
        }

        /// <summary>
        /// Возвращает список объектов, соответствующих заданным условиям
        /// </summary>
        /// <param name="where">Условия фильтрации</param>
        /// <param name="navigationProperties">Области данных, возвращаемые с объектом</param>
        /// <returns>Список объектов</returns>
        public virtual IList<T> GetListDetached(System.Func<T, bool> where, params Expression<System.Func<T, object>>[] navigationProperties)
        {
            //Настройка запроса
            IQueryable<T> query = dbSet;
            //Проверка параметров фильтрации
            foreach (Expression<System.Func<T, object>> navigationProperty in navigationProperties) query = query.Include(navigationProperty);

            //Выполнение запроса
            return query.AsNoTracking().Where(where).ToList();
        }

        /// <summary>
        /// Возвращает единственный объект, соответствующий заданным условиям
        /// </summary>
        /// <param name="where">Условия фильтрации</param>
        /// <param name="navigationProperties">Области данных, возвращаемые с объектом</param>
        /// <returns>Объекта</returns>
        public virtual T GetSingleDetached(System.Func<T, bool> where, params Expression<System.Func<T, object>>[] navigationProperties)
        {
            //Настройка запроса
            IQueryable<T> query = dbSet;
            //Проверка параметров фильтрации
            foreach (Expression<System.Func<T, object>> navigationProperty in navigationProperties) query = query.Include(navigationProperty);

            //Выполнение запроса
            return query.AsNoTracking().FirstOrDefault(where);
        }

        #endregion
    }
}
