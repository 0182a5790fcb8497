/*
 * Keeps static Excel state: Initialise takes the running application from Excel-DNA and caches its
 * user name, and DisposeXlResources clears only the application reference, so UserName keeps its
 * last value.
 */
using System.Collections.Concurrent;
using Cyredor.Compute.Excel.Services;
using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;

namespace Cyredor.Compute.Excel
{
    public static class ExcelResources
    {
        public static Application XlApp { get; set; } = null;

        public static ExcelLibraryService ExcelLibraryService { get; set; } = null;

        /// <summary>
        /// Stays empty until Initialise runs; CustomXML uses this value as the key for each user's
        /// stored settings.
        /// </summary>
        public static string UserName { get; set; } = string.Empty;

        public static void Initialise()
        {
            XlApp = (Application)ExcelDnaUtil.Application;
            UserName = XlApp.UserName;
        }

        public static void DisposeXlResources()
        {
            XlApp = null;
        }
    }
}
