/*
 * Declares generic add, read, update and remove operations over entity type T, with lookup by a
 * long identifier.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Zendeza.Data.Archive
{
    /// <summary>
	/// IRepository
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public interface IRepository<T> where T : class
    {
        T Add(T entity);
        List<T> GetAll();
        T GetByID(long ID);
        void Update(T entity);
        void Remove(T entity);
        /// <summary>
        /// The filter is an expression tree, not the plain delegate taken by the detached queries.
        /// </summary>
        IEnumerable<T> Find(Expression<System.Func<T, bool>> filter);
    }
}
