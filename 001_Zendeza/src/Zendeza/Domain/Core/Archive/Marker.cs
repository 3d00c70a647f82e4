/*
 * Holds a marker's numeric ID and name; ToString returns Name alone, which is null until set.
 */
namespace Zendeza.Domain.Core.Archive
{
    public class Marker
    {
        private int m_id;

        public int ID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        private string m_Name;

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
