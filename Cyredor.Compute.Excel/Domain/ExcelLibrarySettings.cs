 /*
  * Carries one flag, whether to show a library warning, set through the constructor.
  */
 namespace Cyredor.Compute.Excel.Domain
{
    public class ExcelLibrarySettings
    {
        public bool DisplayLibraryWarning { get; set; }

        public ExcelLibrarySettings(bool displayLibraryWarning)
        {
            DisplayLibraryWarning = displayLibraryWarning;
        }
    }
}
