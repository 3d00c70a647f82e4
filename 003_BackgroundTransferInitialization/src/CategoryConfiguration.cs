/*
 * Entity Framework type configuration for Category that adds no mappings of its own.
 */
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.ModelConfiguration.Configuration;

internal class CategoryConfiguration : EntityTypeConfiguration<Category>
{
}
