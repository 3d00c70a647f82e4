using System;

namespace Zendeza.Domain.Core.Archive
{
    /// <summary>
    /// A hospital department. Equal by Name, the field a department is matched by across archives.
    /// </summary>
    public class HospitalDepartment : IEquatable<HospitalDepartment>
    {
        public int ID { get; set; }
        public string Name { get; set; }

        public bool Equals(HospitalDepartment other)
        {
            return other != null && Name == other.Name;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as HospitalDepartment);
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
