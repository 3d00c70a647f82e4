/*
 * Maps Province onto the Province table in Entity Framework, naming its ID and Name columns and
 * keying rows on ID.
 */
using System.Data.Entity.ModelConfiguration;
using Zendeza.Domain.Core.Archive;

internal class ProvinceConfiguration : EntityTypeConfiguration<Province>
{
    public ProvinceConfiguration()
    {
        ToTable( "Province" );
        Property( u => u.ID ).HasColumnName( "ID" );
        Property( u => u.Name ).HasColumnName( "Name" );
        HasKey( u => u.ID );
    }
}
