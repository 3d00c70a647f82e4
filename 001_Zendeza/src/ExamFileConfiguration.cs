/*
 * Describes to Entity Framework how ExamFile objects map onto rows of table ExamFile. Each
 * property named here is bound to a column with the same name plus a leading underscore, and ID is
 * the key. The mapping covers storage, people, department, file path, size, timing and comment
 * data, but it only maps columns and adds no relationships or constraints.
 */
using System.Data.Entity.ModelConfiguration;
using Zendeza.Domain.Core.Archive;


internal class ExamFileConfiguration : EntityTypeConfiguration<ExamFile>
{
    public ExamFileConfiguration()
    {

        this.ToTable("ExamFile");
        this.Property(a => a.ID).HasColumnName("_ID");
        this.Property(v => v.ExamID).HasColumnName("_ExamID");
        this.Property(v => v.StorageID).HasColumnName("_StorageID");
        // For example, Primary is read from and written to _Primary, and Date to _Date; changing
        // one of these strings means the database column must be renamed too.
        this.Property(v => v.Primary).HasColumnName("_Primary");
        this.Property(v => v.ExamFileTypeID).HasColumnName("_ExamFileTypeID");
        this.Property(v => v.Date).HasColumnName("_Date");
        this.Property(v => v.TechnicianID).HasColumnName("_TechnicianID");
        this.Property(v => v.DoctorID).HasColumnName("_DoctorID");
        this.Property(v => v.ReqDoctorID).HasColumnName("_ReqDoctorID");
        this.Property(v => v.HospitalDepartmentID).HasColumnName("_HospitalDepartmentID");
        this.Property(v => v.Duration).HasColumnName("_Duration");
        // Any ExamFile property not named in this constructor would keep Entity Framework's
        // default column name, which is the plain property name without an underscore.
        this.Property(v => v.PathLocal).HasColumnName("_PathLocal");
        this.Property(v => v.PathArchive).HasColumnName("_PathArchive");
        this.Property(v => v.FileDateLastModify).HasColumnName("_FileDateLastModify");
        this.Property(v => v.FileLen).HasColumnName("_FileLen");
        this.Property(v => v.Comment).HasColumnName("_Comment");
        this.Property(v => v.UsedByResource).HasColumnName("_UsedByResource");
        // ID is the only key, and ExamID, StorageID, TechnicianID, DoctorID and the other ID
        // columns are mapped as plain values.
        this.HasKey(a => a.ID);
    }
}
