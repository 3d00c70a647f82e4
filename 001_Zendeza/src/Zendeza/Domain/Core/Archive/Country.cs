namespace Zendeza.Domain.Core.Archive
{
    /// <summary>
    /// A country as a plain ID and name, shown by its Name.
    /// </summary>
    public class Country
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public override string ToString()
        {
            return Name;
        }
    }
}
