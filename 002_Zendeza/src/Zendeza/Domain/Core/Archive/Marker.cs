/*
 * Marker record with ID and Name; ToString returns the Name alone, which may be null.
 */
using System.ComponentModel.DataAnnotations;

namespace Zendeza.Domain.Core.Archive
{
    public class Marker
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
