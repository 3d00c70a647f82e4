/*
 * Exposes the Storages set of an ArchiveContext through IRepository; Add, Update and Remove only
 * stage changes on the context until it saves.
 */
using Zendeza.Domain.Core.Archive;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Zendeza.Data.Archive
{
    [Obsolete]
    public class StorageRepository : IRepository<Storage>
    {
        private ArchiveContext archiveContext;

        public StorageRepository(ArchiveContext archiveContext)
        {
            this.archiveContext = archiveContext;
        }

        public Storage Add(Storage t)
        {
            Storage storage = archiveContext.Storages.Add(t);
            return storage;
        }

        public List<Storage> GetAll()
        {
            return archiveContext.Storages.ToList();
        }

        public Storage GetByID(long ID)
        {
            // Yields null when no storage has this ID.
            var storage = archiveContext.Storages.Where(t => t.ID == ID).FirstOrDefault();
            return storage;
        }

        public void Update(Storage t)
        {
            // Setting Modified attaches the storage if it is detached and marks all its properties
            // to be written.
            archiveContext.Entry(t).State = System.Data.Entity.EntityState.Modified;
        }

        public void Remove(Storage t)
        {
            archiveContext.Storages.Remove(t);
        }

        public IEnumerable<Storage> Find(Expression<Func<Storage, bool>> filter)
        {
            // Without a filter the whole set is returned; either way the query runs only when
            // enumerated.
            var list = filter != null ? archiveContext.Storages.Where(filter) : archiveContext.Storages;
            return list;
        }
    }
}
