/*
 * Exposes the archive context's marker set through the generic repository interface. Add, Remove
 * and Update only change what the context tracks, and none of them saves. The changes reach the
 * database when the ArchiveContext passed to the constructor is saved.
 */
namespace Zendeza.Data.Archive
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Zendeza.Domain.Core.Archive;

    /// <summary>
    /// The attribute carries no message, so each use of this class raises a plain obsolete warning
    /// at compile time.
    /// </summary>
    [Obsolete()]
    public class MarkerRepository : IRepository<Marker>
    {
        private readonly ArchiveContext _archiveContext;

        public MarkerRepository(ArchiveContext archiveContext)
        {
            this._archiveContext = archiveContext;
        }

        public Marker Add(Marker t)
        {
            var created = this._archiveContext.Markers.Add(t);
            return created;
        }

        public List<Marker> GetAll()
        {
            return this._archiveContext.Markers.ToList();
        }

        public Marker GetByID(long ID)
        {
            // Returns null when no marker has this ID; the filter runs in the query, so only the
            // first match is loaded.
            var foundMarker = this._archiveContext.Markers.Where(marker => marker.ID == ID).FirstOrDefault();
            return foundMarker;
        }



        public void Update(Marker t)
        {
            // Marks the entity as Modified, so saving updates the existing row.
            this._archiveContext.Entry(t).State = System.Data.Entity.EntityState.Modified;
        }

        public void Remove(Marker t)
        {
            this._archiveContext.Markers.Remove(t);
        }

        /// <summary>
        /// A null filter returns the whole set instead of throwing. Either way the result is an
        /// unexecuted query, which runs again each time it is enumerated.
        /// </summary>
        public IEnumerable<Marker> Find(Expression<Func<Marker, bool>> filter)
        {
            if (filter == null)
            {
                return this._archiveContext.Markers;
            }
            else
            {
                return this._archiveContext.Markers.Where(filter);
            }
        }
    }
}
