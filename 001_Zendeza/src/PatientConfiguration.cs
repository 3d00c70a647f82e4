/*
 * Maps the Patient entity for Entity Framework onto a table named Patient, binding each listed
 * property to a column of the same name and making ID the primary key. All of the mapping is
 * declared in the constructor, so it takes effect when an instance is registered with a model
 * builder, and the class holds no state of its own.
 */
using Zendeza.Domain.Core.Archive;
using System.Data.Entity.ModelConfiguration;

internal class PatientConfiguration : EntityTypeConfiguration<Patient>
{
    /// <summary>
    /// Each HasColumnName call names the column explicitly, so renaming a C# property here keeps it
    /// bound to the same database column.
    /// </summary>
    public PatientConfiguration()
    {
        this.ToTable("Patient");

        Property(p => p.ID).HasColumnName("ID");
        Property(p => p.Title).HasColumnName("Title");
        Property(p => p.LastName).HasColumnName("LastName");

        Property(p => p.FirstName).HasColumnName("FirstName");
        Property(p => p.MiddleName).HasColumnName("MiddleName");
        Property(p => p.BirthDate).HasColumnName("BirthDate");

        Property(p => p.SexMale).HasColumnName("SexMale");
        Property(p => p.Height).HasColumnName("Height");
        Property(p => p.Weight).HasColumnName("Weight");

        Property(p => p.Address).HasColumnName("Address");
        Property(p => p.CityID).HasColumnName("CityID");
        Property(p => p.ProvinceID).HasColumnName("ProvinceID");

        Property(p => p.ZipCode).HasColumnName("ZipCode");
        Property(p => p.CountryID).HasColumnName("CountryID");
        Property(p => p.TelephoneHome).HasColumnName("TelephoneHome");

        Property(p => p.TelephoneWork).HasColumnName("TelephoneWork");
        Property(p => p.InsuranceNumber).HasColumnName("InsuranceNumber");
        Property(p => p.InsuranceCompany).HasColumnName("InsuranceCompany");

        Property(p => p.PatientCode1).HasColumnName("PatientCode1");
        Property(p => p.PatientCode2).HasColumnName("PatientCode2");

        Property(p => p.HospitalDepartmentID).HasColumnName("HospitalDepartmentID");
        Property(p => p.DoctorTechnicianID).HasColumnName("DoctorTechnicianID");
        Property(p => p.Free1).HasColumnName("Free1");
        Property(p => p.Free2).HasColumnName("Free2");
        Property(p => p.MarkerID).HasColumnName("MarkerID");
        Property(p => p.UsedByResource).HasColumnName("UsedByResource");

        Property(p => p.RecDate).HasColumnName("RecDate");

        // ID is the key, so the ID lookups in the repositories and the UPDATE sent for an entity
        // in the Modified state both match on this column.
        this.HasKey(p => p.ID);
    }
}
