/*
 * Reads resources from the Risorse table of an Access database through ResourceContext and turns
 * each row into a Resource. GetAll loads every row and hands each one to BindRowToDbResource,
 * while the other repository members throw NotImplementedException.
 */
using Zendeza.Domain.Core.Archive;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Data;
using System.Linq.Expressions;

namespace Zendeza.Data.Archive
{
    public class ResourceRepository : IRepository<Resource>
    {
        private ResourceContext resourceContext;

        public ResourceRepository(ResourceContext resourceContext)
        {
            this.resourceContext = resourceContext;
        }

        /// <summary>
        /// Copies one Risorse row into a new Resource, using the table's own column names.
        /// Field&lt;int&gt; and Field&lt;bool&gt; throw if the column holds DBNull, while
        /// Field&lt;string&gt; gives null.
        /// </summary>
        private Resource BindRowToDbResource(DataRow row)
        {
            Resource resource = new Resource();
            
            resource.ID = row.Field<int>("IDRisorsa");
            resource.Description = row.Field<string>("Descrizione");

            resource.PathResource = row.Field<string>("PathRisorsa");
            resource.DbLink = row.Field<string>("DbCollegato");

            resource.Visible = row.Field<bool>("Visualizza");
            resource.ModeRW = row.Field<bool>("ReadWrite");
            resource.Removable = row.Field<bool>("Rimovibile");
            resource.DoubleSide = row.Field<bool>("Pagine2Facciate");

            resource.Provider = row.Field<string>("Provider");
            resource.ServerName = row.Field<string>("NomeServer");
            resource.DatabaseName = row.Field<string>("DatabaseName");
            resource.User = row.Field<string>("Utente");
            resource.Password = row.Field<string>("Password");

            // SQL authentication is switched on only when both User and Password are non-empty; a
            // row with a user but a null or empty password leaves the flag as the Resource
            // constructor set it.
            if (!string.IsNullOrEmpty(resource.User) && !string.IsNullOrEmpty(resource.Password))
            {
                resource.UseSqlAuthentication = true;
            }

            return resource;
        }

        public Resource Add(Resource t)
        {
            throw new NotImplementedException();
        }

        public List<Resource> GetAll()
        {
            // Read resources from Access Database
            string query = "SELECT * FROM Risorse";

            // The whole table is loaded into memory, and each call builds a new adapter and
            // connection through the context.
            DataTable dtResource = resourceContext.CreateQueryDataTable(query);

            var resourceCollection = from d in dtResource.AsEnumerable() select d;

            List<Resource> resources = new List<Resource>();

            // Rows keep the order the query returned them in; an empty table gives an empty list.
            foreach (DataRow row in resourceCollection)
            {
                resources.Add(BindRowToDbResource(row));
            }

            return resources;
        }

        public Resource GetByID(long ID)
        {
            throw new NotImplementedException();
        }

        public void Update(Resource t)
        {
            throw new NotImplementedException();
        }

        public void Remove(Resource t)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<Resource> Find(Expression<Func<Resource, bool>> filter)
        {
            throw new NotImplementedException();
        }
    }
}
