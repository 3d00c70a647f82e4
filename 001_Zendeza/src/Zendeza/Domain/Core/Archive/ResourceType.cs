/*
 * Kind of a resource: descriptive type, external type, mode flag and removability; Resource's
 * constructor supplies defaults.
 */
namespace Zendeza.Domain.Core.Archive
{
    public class ResourceType
    {
        public long ID { get; set; }
        public string Description { get; set; }
        public ResourceDescriptionType ResourceDescriptionType { get; set; }

        public int MyProperty { get; set; }

        public ResourceExtType ExtType { get; set; }

        public bool ResourceMode { get; set; }

        public bool IsRemovable { get; set; }
    }
}
