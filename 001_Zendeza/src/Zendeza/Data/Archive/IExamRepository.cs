/*
 * Adds a lookup to the exam repository that returns one exam matched by a delegate filter and
 * takes navigation-property expressions.
 */
using System;
using Zendeza.Domain.Core.Archive;
using System.Linq.Expressions;

namespace Zendeza.Data.Archive
{
    public interface IExamRepository : IRepository<Exam>
    {
        Exam GetExamDetached(Func<Exam, bool> where, params Expression<Func<Exam, object>>[] navigationProperties);
    }
}
