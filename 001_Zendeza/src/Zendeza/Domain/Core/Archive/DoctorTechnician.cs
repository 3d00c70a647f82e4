/*
 * Holds one doctor or technician and gives it value equality that ignores ID and Title. Rows
 * loaded from different archives have different keys, but they compare equal when the four matched
 * fields agree.
 */
using System;

namespace Zendeza.Domain.Core.Archive
{
    /// <summary>
    /// A doctor or technician. Equal by first name, last name, IsDoctor and IsInternal, the fields
    /// a person is matched by across archives.
    /// </summary>
    public class DoctorTechnician : IEquatable<DoctorTechnician>
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool IsDoctor { get; set; }
        public bool IsInternal { get; set; }

        public bool Equals(DoctorTechnician other)
        {
            if (other == null) return false;
            return FirstName == other.FirstName && LastName == other.LastName
                && IsDoctor == other.IsDoctor && IsInternal == other.IsInternal;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DoctorTechnician);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-add wrap on overflow instead of throwing.
            unchecked
            {
                int result = 17;
                // A null name adds nothing to the hash; equal objects have the same nulls, so they
                // still hash alike.
                if (FirstName != null) result = result * 23 + FirstName.GetHashCode();
                if (LastName != null) result = result * 23 + LastName.GetHashCode();
                result = result * 23 + IsDoctor.GetHashCode();
                return result * 23 + IsInternal.GetHashCode();
            }
        }

        public override string ToString()
        {
            // A null part prints as empty: with only LastName "Neri" the result is " Neri".
            return FirstName + " " + LastName;
        }
    }
}
