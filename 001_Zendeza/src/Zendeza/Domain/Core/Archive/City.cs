namespace Zendeza.Domain.Core.Archive
{
    /// <summary>
    /// A city as a plain ID and name, shown by its Name.
    /// </summary>
    public class City
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public override string ToString()
        {
            return Name;
        }
    }
}
