#region usings

using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;

#endregion

namespace Zendeza.Data.Archive
{
    /// <summary>
    /// Базовый репозиторий для работы с объектами T,
    /// предоставляющий стандартные возможности CRUD
    /// </summary>
    /// <typeparam name="T">Тип объекта, для которого будет создаваться репозиторий</typeparam> 
    public class GenericRepository<T> : IRepository<T> where T : class
    {
        #region Fields

        /// <summary>
        /// Контекст архива
        /// </summary>
        private readonly ArchiveContext _archiveContext;
        /// <summary>
        /// ДШ
        /// </summary>
        protected readonly IDbSet<T> entitySet;

        #endregion

        #region Constructors

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        /// <param name="archiveContext">Контекст БД</param>
        public GenericRepository(ArchiveContext archiveContext)
        {
            //Проверка инжекции
            if (archiveContext == null)
                throw new ArgumentNullException("Контекст БД is null");

            //Сохранение параметров
            this._archiveContext = archiveContext;
            // Set<T> throws if T is not part of the context model, so an unmapped type fails here
            // at construction.
            this.entitySet = archiveContext.Set<T>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Добавление объекта в хранилище
        /// </summary>
        /// <param name="entity">Объект для добавления</param>
        public T Add(T entity)
        {
            //Проверка передаваемых параметров
            if (entity == null)
                throw new ArgumentNullException("entity is null");

            // Only stages the entity as Added; the caller must save the context.
            return this.entitySet.Add(entity);
        }

        /// <summary>
        /// Запрос всех объектов хранилища
        /// </summary>
        /// <returns>Список всех объектов хранилища</returns>
        public List<T> GetAll()
        {
            // Every entity is loaded into memory and tracked.
            return this.entitySet.ToList();
        }

        /// <summary>
        /// Запрос объекта по ID
        /// </summary>
        /// <param name="ID">ID желаемого объекта</param>
        /// <returns>Запрошенный объект</returns>
        public T GetByID(long ID)
        {
            // Find checks entities already tracked before querying, so it can return unsaved local
            // changes; it returns null when none match. The archive's keys are int, and Find
            // needs the key in its own type.
            return this.entitySet.Find((int)ID);
        }

        /// <summary>
        /// Обновление объекта
        /// </summary>
        /// <param name="entity">Обновляемый объект</param>
        public void Update(T entity)
        {
            //Проверка передаваемых параметров
            if (entity == null)
                throw new ArgumentNullException("entity is null");

            //Проверка отсоединённости объекта
            if (this._archiveContext.Entry(entity).State == EntityState.Detached)
            {
                //Подключение объекта к ДШ
                this.entitySet.Add(entity);

                //Перебор объектов ДШ
                // Only this entity's entry; other entries, such as pending inserts, keep their state.
                foreach (var detachedEntry in this._archiveContext.ChangeTracker.Entries<T>().Where(e => e.Entity == entity))
                {
                    //Перевод объекта в состояние "Изменён" 
                    detachedEntry.State = System.Data.Entity.EntityState.Modified;
                }
            }

            //Перевод объекта в состояние "Изменён" 
            this._archiveContext.Entry(entity).State = System.Data.Entity.EntityState.Modified;
        }

        /// <summary>
        /// Удаление объекта из хранилища
        /// </summary>
        /// <param name="entity">Удаляемый объект</param>
        public void Remove(T entity)
        {
            //Проверка передаваемых параметров
            if (entity == null)
                throw new ArgumentNullException("entity is null");

            // Throws if the entity is not tracked by this context.
            this.entitySet.Remove(entity);
        }

        /// <summary>
        /// Выполняет запрос выборки объектов по указанному выражению
        /// </summary>
        /// <param name="filter">Выражение, по которому необходимо осуществить идентификацию объектов</param>
        /// <returns>Список объектов, соответствующих выражению filter</returns>
        public IEnumerable<T> Find(Expression<Func<T, bool>> filter)
        {
            //Настройка запроса
            IQueryable<T> query = this.entitySet;

            //Проверка параметра поиска
            if (filter != null)
                query = query.Where(filter);

            //Выполнение запроса
            return query.ToList();
        }

        #endregion
    }
}
