using System;
using System.Linq;
using ExcelDna.Integration;
using System.IO;
using Microsoft.Office.Interop.Excel;
using Cyredor.Compute.DesktopUtils;

namespace Cyredor.Compute.Excel
{

    /// <summary>
    /// Worksheet functions for file access and for locating the folder of the workbook that holds
    /// the calling cell.
    /// </summary>
    public static class FileSystem
    {

        [ExcelFunction(
            Name = "DrameZo.FileSystem.WriteFile",
            Description = "Writes content to a file"
        )]
        public static object WriteFile(
        [ExcelArgument(Description = "Path to write to")] string path,
        [ExcelArgument(Description = "File contents")] string contents
        )
        {
            try
            {
                // WriteAllText creates the file or overwrites it whole; the path is returned so a
                // dependent cell can chain on the written file.
                System.IO.File.WriteAllText(path, contents);
                return path;
            }
            catch
            {
                // Any failure (bad path, no permission, locked file) shows as #N/A in the cell
                // rather than an exception.
                return ExcelError.ExcelErrorNA;
            }
        }

        [ExcelFunction(
            Name = "DrameZo.FileSystem.ReadFile",
            Description = "Reads content from a file"
        )]
        public static object ReadFile(
        [ExcelArgument(Description = "Path to write to")] string path
        )
        {
            try
            {
                // Reads the whole file as text; a missing or unreadable file gives #N/A.
                return System.IO.File.ReadAllText(path);
            }
            catch
            {
                return ExcelError.ExcelErrorNA;
            }
        }

        [ExcelFunction(
            Name = "DrameZo.FileSystem.CurrentDirectory",
            Description = "Returns the current directory of the spreadsheet"
        )]
        public static object CurrentDirectory()
        {
            try
            {
                // The folder comes from the workbook of the calling cell, not the active workbook,
                // so it stays right when several workbooks are open.
                return CurrentFolder();
            }
            catch (Exception e)
            {
                // An unsaved workbook or a call from outside a cell also ends up here as #N/A.
                return ExcelError.ExcelErrorNA;
            }
        }

        public static string CurrentFolder()
        {
            // Path is empty until the workbook has been saved, so there is no folder to return
            // before then.
            var path = GetWorkbookOfRunningCell().Path;
            if (string.IsNullOrEmpty(path))
                throw new Exception("Workbook is not saved - cannot determine the current directory");

            return path;
        }

        //Should be used when you definitely need the current file
        //e.g. for saving a file to help with interop in a function that
        //will fail with it
        public static string TryGetCurrentFolder()
        {
            string currentFolder = null;
            try
            {
                // Swallows every failure, so null stands for unsaved, no calling cell or workbook
                // not found alike.
                currentFolder = CurrentFolder();
            }
            catch { }
            return currentFolder;
        }
        
        //Should be used when you would prefer to have the current file
        //but can still work if not e.g. for determining a good location
        //to write a file to if possible
        public static string TryGetActiveFolder()
        {
            // Uses the active workbook, which can differ from the one holding the calling cell.
            var path = ExcelResources.XlApp.ActiveWorkbook.Path;
            if (string.IsNullOrEmpty(path))
            {
                return null; //Indicate that workbook has not been saved yet.
            }
            else
            {
                return path;
            }
        }

        private static Workbook GetWorkbookOfRunningCell()
        {
            // The sheet name comes back as "[Book.xlsx]Sheet1", so the workbook name must be split
            // out before lookup.
            var cname = GetWorkbookWorksheetNameOfRunningCell();
            var (bookName, _) = SplitWbWsName(cname);
            return GetWorkBookByName(bookName);
        }

        public static Workbook GetWorkBookByName(string bookName)
        {
            // note: a cast is used here to convert the .Net "System.Collections.IEnumerable"
            // to an IEnumerable<Workbook> which can be iterated using something
            // like Linq's FirstOrDefault
            var workbooks = ExcelResources.XlApp.Workbooks.Cast<Workbook>();
            // Matches on Name, which holds the file name with extension, compared
            // case-sensitively; the first match wins.
            var firstWorkbook = workbooks.FirstOrDefault(wb => wb.Name == bookName);
            if (firstWorkbook == null)
                throw new Exception("Workbook "
                    + bookName
                    + " could not be found, current workbooks are ["
                    + string.Join(", ", workbooks.Select(wb => wb.Name))
                    + "].");

            return firstWorkbook;
        }

        public static string GetWorkbookWorksheetNameOfRunningCell()
        {

            if (ExcelResources.XlApp == null)
                throw new Exception("No application.");


            // xlfCaller only gives an ExcelReference when called from a worksheet cell; from a
            // macro or button it does not.
            if (!(XlCall.Excel(XlCall.xlfCaller) is ExcelReference XLcaller))
                throw new Exception("No calling excel reference.");

            // xlSheetNm gives the book and sheet name of the reference in "[book]sheet" form.
            if (!(XlCall.Excel(XlCall.xlSheetNm, XLcaller) is string wbWsName))
                throw new Exception("No sheet name found.");

            return wbWsName;
        }

        public static (string, string) SplitWbWsName(string cname)
        {
            // Cname has form '[Book4.xls]Sheet1'
            var split = System.Text.RegularExpressions.Regex.Match(cname, @"\[([^\]]+)\](.+)");
            // The first closing bracket ends the book name and everything after it, including
            // further brackets, is the sheet name.
            if (!split.Success)
            {
                throw new Exception("Sheet name '" + cname + "' does name match format '[book]sheet'.");
            }
            var bookName = split.Groups[1].Value;
            var sheetName = split.Groups[2].Value;
            return (bookName, sheetName);
        }

    }
}
