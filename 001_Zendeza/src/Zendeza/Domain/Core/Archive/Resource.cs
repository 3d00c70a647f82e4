/*
 * Settings for a storage location: its folder path, database server and credentials, plus type and
 * display fields. From these it builds a SQL Server connection string, a temp folder path under
 * PathResource and a temp copy of another resource. The constructor sets the string fields to
 * empty strings, so a new Resource fails IsValid until Description and PathResource are filled.
 */
using System.IO;

namespace Zendeza.Domain.Core.Archive
{
    public class Resource
    {
        public int ID { get; set; }
        public string Description { get; set; }
        public string PathResource { get; set; }
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string DbLink { get; set; }
        public bool Visible { get; set; }
        public bool ModeRW { get; set; }
        public bool Removable { get; set; }
        public bool DoubleSide { get; set; }
        public ResourceType ResourceType { get; set; }
        public string Icon { get; set; }
        public string Provider { get; set; }

        public bool UseSqlAuthentication { get; set; }

        /// <summary>
        /// Uses Uid and Pwd when UseSqlAuthentication is set, otherwise Windows integrated
        /// security; for ServerName "S", DatabaseName "D" and the flag off it gives
        /// "Server=S;Database=D;Trusted_Connection=True;". Values are inserted as they stand.
        /// </summary>
        public string ConnectionString {
            get
            {
                return UseSqlAuthentication ? $"Server={ServerName};Database={DatabaseName};Uid={User};Pwd={Password};" : $"Server={ServerName};Database={DatabaseName};Trusted_Connection=True;";          
            } 
        }

        public Resource()
        {
            Description = "";
            PathResource = "";
            DbLink = "";
            Visible = false;
            ModeRW = false;
            Removable = false;
            DoubleSide = false;
            // The nested ResourceType is created here, so a default resource never has a null
            // type.
            this.ResourceType = new ResourceType
            {
                Description = "",
                ExtType = ResourceExtType.Disk,
                IsRemovable = false,
                ResourceDescriptionType = ResourceDescriptionType.None,
                ResourceMode = false
            };
            Icon = "";
            Provider = "";
            ServerName = "";
            DatabaseName =  "";
            User = "";
            Password = "";
            UseSqlAuthentication = false;
        }

        public override string ToString()
        {
            return this.Description + @" [" + this.PathResource + ']';
        }

        /// <summary>
        /// An empty suffix gives "Temp"; suffix " x " gives "Temp_x" after trimming. A null suffix
        /// passes the empty check and then fails on Trim, so callers pass a string. With
        /// PathResource "R" the result is Path.Combine("R", "Temp_x").
        /// </summary>
        public string GetTempResourceFolder(string tempFolderSuffix)
        {
            var tempFolder = @"Temp";
            if (tempFolderSuffix != "") tempFolder = $"Temp_{tempFolderSuffix.Trim()}";
            return Path.Combine(PathResource, tempFolder);
        }

        /// <summary>
        /// The copy shares the same ResourceType object with the original.
        /// </summary>
        public Resource ShallowCopy()
        {
            return (Resource)this.MemberwiseClone();
        }

        /// <summary>
        /// Copies the source resource but takes the folder from this resource: its PathResource
        /// plus a temp folder named after its own Description, so for this path "R" and Description
        /// "A" the copy's path is "R\Temp_A" on Windows.
        /// </summary>
        public Resource GetTempResource(Resource sourceResource)
        {
            var tempResource = sourceResource.ShallowCopy();
            tempResource.PathResource = GetTempResourceFolder(Description);
            return tempResource;
        }

        /// <summary>
        /// Only Description and PathResource are checked; connection settings play no part.
        /// </summary>
        public bool IsValid
        {
            get {
                if (string.IsNullOrEmpty(Description)) return false;
                if (string.IsNullOrEmpty(PathResource)) return false;
                return true;
            }
        }
    }
}
