using Zendeza.Domain.Core.Archive.Types;

namespace Zendeza.Domain.Core.Archive
{
    /// <summary>
    /// A kind of exam file; Priority orders the files of an exam when the primary is chosen.
    /// </summary>
    public class ExamFileType
    {
        public int ID { get; set; }
        public string Type { get; set; }
        public bool Primary { get; set; }
        public int Priority { get; set; }
        public bool IsVisible { get; set; }
        public bool File_Exclude { get; set; }
        public string File_App { get; set; }
        public string Prefix { get; set; }
        public string Extension { get; set; }

        /// <summary>
        /// The patient marker, which makes a patient visible on a resource.
        /// </summary>
        public bool IsPatientMarker()
        {
            return ID == (int)ExamFileTypeId.PatMkr;
        }

        public override string ToString()
        {
            return Type;
        }
    }
}
