using Zendeza.Domain.Core.Archive;


// ReSharper disable once CheckNamespace
namespace Zendeza.Domain.Core.Archive
{   
    public enum ResourceDescriptionType: int
    {
        /// <summary>
        /// Zero is the default for an unset int, so an uninitialized value reads as None.
        /// </summary>
        None = 0        
    }
}
