/*
 * Maps the Storage entity for Entity Framework to table TB_StorageArchive, renaming the ID and
 * Name columns and keying on ID.
 */
using Zendeza.Domain.Core.Archive;
using System.Data.Entity.ModelConfiguration;

class StorageConfiguration : EntityTypeConfiguration<Storage>
{
    public StorageConfiguration()
    {
        this.ToTable("TB_StorageArchive");
        
        this.Property(p => p.ID).HasColumnName("IdStorage");
        this.Property(p => p.Name).HasColumnName("DescStorage");
        this.HasKey(k => k.ID);
    }
}
