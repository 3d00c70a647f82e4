using System.Linq;
using Xunit;
using Zendeza.Data.Archive;

public class SmokeTests
{
    [Fact]
    public void ArchiveRoundTrip()
    {
        var r = Fixtures.NewResource("Src");
        var id = Fixtures.SeedExam(r, "Bianchi", Fixtures.F(4, "REP_1.pdf"));
        using (var a = new ArchiveContext(r.ConnectionString))
        {
            var e = a.Exams.Find(id);
            Assert.Equal("Bianchi", e.Patient.LastName);
            Assert.Single(e.ExamFiles);
            Assert.Equal(5, e.ExamFiles.First().ExamFileType.Priority);
        }
    }
}
