/*
 * Tells Entity Framework that Marker rows live in table Marker, with ID and Name in
 * underscore-prefixed columns and ID as key.
 */
using System.Data.Entity.ModelConfiguration;
using Zendeza.Domain.Core.Archive;

internal class MarkerConfiguration : EntityTypeConfiguration<Marker>
{
    public MarkerConfiguration()
    {
        this.ToTable("Marker");
        this.Property(a => a.ID).HasColumnName("_ID");
        this.Property(a => a.Name).HasColumnName("_Name");
        this.HasKey(a => a.ID);
 
    }
}
