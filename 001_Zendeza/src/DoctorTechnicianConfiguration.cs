/*
 * Maps DoctorTechnician onto the DoctorTechnician table in Entity Framework, naming each column
 * after its property and using ID as the primary key.
 */
using System.Data.Entity.ModelConfiguration;
using Zendeza.Domain.Core.Archive;

internal class DoctorTechnicianConfiguration : EntityTypeConfiguration<DoctorTechnician>
{
    public DoctorTechnicianConfiguration()
    {
        ToTable( "DoctorTechnician" );

        Property( u => u.ID ).HasColumnName( "ID" );
        Property( u => u.Title ).HasColumnName( "Title" );
        Property( u => u.FirstName ).HasColumnName( "FirstName" );
        Property( u => u.LastName ).HasColumnName( "LastName" );
        Property( u => u.IsDoctor ).HasColumnName( "IsDoctor" );
        Property( u => u.IsInternal ).HasColumnName( "IsInternal" );

        // Order here does not matter, because EF reads the whole configuration when it builds the
        // model.
        HasKey( u => u.ID );
    }
}
