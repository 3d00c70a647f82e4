/*
 * Tells Entity Framework that City rows live in table City, with ID and Name read from
 * underscore-prefixed columns and ID as key.
 */
using System.Data.Entity.ModelConfiguration;
using Zendeza.Domain.Core.Archive;


internal class CityConfiguration : EntityTypeConfiguration<City>
{
    public CityConfiguration()
    {
        this.ToTable("City");
        this.Property(a => a.ID).HasColumnName("_ID");
        this.Property(a => a.Name).HasColumnName("_Name");
        this.HasKey(a => a.ID);
    }
}
