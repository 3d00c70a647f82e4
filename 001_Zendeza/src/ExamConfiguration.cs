/*
 * Maps the Exam entity to table Exam, giving each of its three properties a column whose name
 * starts with an underscore.
 */
using System.Data.Entity.ModelConfiguration;
using Zendeza.Domain.Core.Archive;


internal class ExamConfiguration : EntityTypeConfiguration<Exam>
{
    public ExamConfiguration()
    {
        this.ToTable("Exam");
        this.Property(a => a.ID).HasColumnName("_ID");
        this.Property(c => c.PatientID).HasColumnName("_PatientID");
        this.Property(c => c.MarkerID).HasColumnName("_MarkerID");
        // ID is the primary key, while PatientID and MarkerID are set up here only as plain
        // columns, with no relationship to other entities.
        this.HasKey(a => a.ID);
    }
}
