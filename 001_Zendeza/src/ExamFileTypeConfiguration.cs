/*
 * Maps ExamFileType onto the ExamFileType table for Entity Framework, giving the column name for
 * each of its nine mapped properties and making ID the primary key.
 */
using System.Data.Entity.ModelConfiguration;
using Zendeza.Domain.Core.Archive;

internal class ExamFileTypeConfiguration : EntityTypeConfiguration<ExamFileType>
{
    public ExamFileTypeConfiguration()
    {
        ToTable( "ExamFileType" );

        // The column is named Id, while the property stays ID.
        Property( u => u.ID ).HasColumnName( "Id" );
        Property( u => u.Type ).HasColumnName( "Type" );
        // EF quotes column names in the SQL it generates, so a column named Primary works even
        // though it is an SQL keyword.
        Property( u => u.Primary ).HasColumnName( "Primary" );
        Property( u => u.Priority ).HasColumnName( "Priority" );
        Property( u => u.IsVisible ).HasColumnName( "IsVisible" );
        Property( u => u.File_Exclude ).HasColumnName( "File_Exclude" );
        Property( u => u.File_App ).HasColumnName( "File_App" );
        Property( u => u.Prefix ).HasColumnName( "Prefix" );
        Property( u => u.Extension ).HasColumnName( "Extension" );

        HasKey( u => u.ID );
    }
}
