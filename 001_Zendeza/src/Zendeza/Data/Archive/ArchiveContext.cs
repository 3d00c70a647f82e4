/*
 * Maps the archive entities onto an existing database through Entity Framework 6 and offers a
 * check that the database can be reached. The static constructor switches off database
 * initialization before any instance exists. Each DbSet exposes one entity set, and
 * OnModelCreating registers one configuration class per entity, so table and column mapping comes
 * from those classes. TestConnection builds a short-lived context only to open its connection.
 */
using System;
using System.Data.Entity;
using Zendeza.Domain.Core.Archive;

namespace Zendeza.Data.Archive
{
    /// <summary>
    /// Entity Framework context over one archive database, opened from Resource.ConnectionString.
    /// Archives exist already, so no database initializer runs.
    /// </summary>
    public class ArchiveContext : DbContext
    {
        static ArchiveContext()
        {
            // A null initializer means EF neither creates nor alters the database that a context
            // opens.
            Database.SetInitializer<ArchiveContext>(null);
        }

        /// <summary>
        /// The string goes unchanged to DbContext, and the configured connection factory turns it
        /// into a connection.
        /// </summary>
        public ArchiveContext(string connectionString) : base(connectionString)
        {
        }

        public DbSet<Exam> Exams { get; set; }
        public DbSet<ExamFile> ExamFiles { get; set; }
        public DbSet<Patient> Patients { get; set; }
        public DbSet<Marker> Markers { get; set; }
        public DbSet<Country> Countries { get; set; }
        public DbSet<Province> Provinces { get; set; }
        public DbSet<City> Cities { get; set; }
        public DbSet<DoctorTechnician> DoctorTechnicians { get; set; }
        public DbSet<HospitalDepartment> HospitalDepartments { get; set; }
        public DbSet<ExamFileType> ExamFileTypes { get; set; }
        public DbSet<Storage> Storages { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Configurations.Add(new ExamConfiguration());
            modelBuilder.Configurations.Add(new ExamFileConfiguration());
            modelBuilder.Configurations.Add(new PatientConfiguration());
            modelBuilder.Configurations.Add(new MarkerConfiguration());
            modelBuilder.Configurations.Add(new CountryConfiguration());
            modelBuilder.Configurations.Add(new ProvinceConfiguration());
            modelBuilder.Configurations.Add(new CityConfiguration());
            modelBuilder.Configurations.Add(new DoctorTechnicianConfiguration());
            modelBuilder.Configurations.Add(new HospitalDepartmentConfiguration());
            modelBuilder.Configurations.Add(new ExamFileTypeConfiguration());
            modelBuilder.Configurations.Add(new StorageConfiguration());
        }

        /// <summary>
        /// True only when the database named by the connection string can be opened.
        /// </summary>
        public static bool TestConnection(string connectionString)
        {
            try
            {
                using (var context = new ArchiveContext(connectionString))
                {
                    // Open forces a real round trip, because building the context alone touches no
                    // database.
                    context.Database.Connection.Open();
                    // Returning inside the using block still disposes the context and its
                    // connection.
                    return true;
                }
            }
            catch (Exception)
            {
                // Any exception, such as a missing database or a refused login, becomes false, and
                // its detail is dropped.
                return false;
            }
        }
    }
}
