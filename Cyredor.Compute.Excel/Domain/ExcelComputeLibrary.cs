/*
 * Plain data holder for a library's name, latest and user versions, id and enabled flag.
 */
namespace Cyredor.Compute.Excel.Domain
{
    public class ExcelComputeLibrary
    {
        public string Name { get; set; }
        public string LatestVersion { get; set; }
        public string UserVersion { get; set; }
        public int LibraryId { get; set; }
        public bool Enabled { get; set; }
    }
}
