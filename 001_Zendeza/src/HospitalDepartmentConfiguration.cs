/*
 * Maps HospitalDepartment onto the HospitalDepartment table for Entity Framework, with the columns
 * Id and Name and the ID property as primary key.
 */
using System.Data.Entity.ModelConfiguration;
using Zendeza.Domain.Core.Archive;

internal class HospitalDepartmentConfiguration : EntityTypeConfiguration<HospitalDepartment>
{
    public HospitalDepartmentConfiguration()
    {
        ToTable( "HospitalDepartment" );

        Property( u => u.ID ).HasColumnName( "Id" );
        Property( u => u.Name ).HasColumnName( "Name" );

        HasKey( u => u.ID );
    }
}
