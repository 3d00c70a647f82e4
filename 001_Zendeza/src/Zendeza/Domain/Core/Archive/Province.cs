/*
 * Named province with an ID; ToString shows only the name.
 */
namespace Zendeza.Domain.Core.Archive
{
    public class Province
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public override string ToString()
        {
            return Name;
        }
    }
}
