/*
 * Declares query methods that return entities along with navigation properties passed as
 * expressions; their filters are plain delegates, unlike the expression-tree filter of Find in
 * IRepository.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Zendeza.Data.Archive
{
    public interface IDetachedRepository<T> where T : class
    {
        IList<T> GetAllDetached(params Expression<Func<T, object>>[] navigationProperties);
        IList<T> GetListDetached(Func<T, bool> where, params Expression<Func<T, object>>[] navigationProperties);
        T GetSingleDetached(Func<T, bool> where, params Expression<Func<T, object>>[] navigationProperties);
    }
}
