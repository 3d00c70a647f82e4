/*
 * Exposes the Provinces set of an ArchiveContext through IRepository: reads query the context,
 * while Add, Update and Remove only stage changes that reach the database when the context saves
 * them.
 */
using Zendeza.Domain.Core.Archive;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Zendeza.Data.Archive
{
    [Obsolete]
    public class ProvinceRepository : IRepository<Province>
    {
        private ArchiveContext archiveContext;

        public ProvinceRepository(ArchiveContext archiveContext)
        {
            this.archiveContext = archiveContext;
        }

        public Province Add(Province t)
        {
            Province province = archiveContext.Provinces.Add(t);
            return province;
        }

        public List<Province> GetAll()
        {
            return archiveContext.Provinces.ToList();
        }

        public Province GetByID(long ID)
        {
            // Returns null when no province has this ID.
            var province = archiveContext.Provinces.Where(t => t.ID == ID).FirstOrDefault();
            return province;
        }

        public void Update(Province t)
        {
            // Marking the entry Modified attaches a detached province and flags every property for
            // update.
            archiveContext.Entry(t).State = System.Data.Entity.EntityState.Modified;
        }

        public void Remove(Province t)
        {
            archiveContext.Provinces.Remove(t);
        }

        public IEnumerable<Province> Find(Expression<Func<Province, bool>> filter)
        {
            if (filter != null)
            {
                // The query is deferred and runs when the caller enumerates it; a null filter
                // yields the whole set.
                return archiveContext.Provinces.Where(filter);
            }

            return archiveContext.Provinces;
        }
    }
}
