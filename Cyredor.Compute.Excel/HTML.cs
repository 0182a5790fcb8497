/*
 * Exposes an Excel function that collects an output path and two to twenty input paths, then
 * passes them with the saved workbook's folder to the desktop HTML combiner. Optional arguments go
 * through Helpers.ParseOptional, so omitted ones drop out and the rest keep their order. Any
 * failure, from a non-text optional argument to an unsaved workbook, comes back as the exception
 * message in the cell rather than as an Excel error value.
 */
using ExcelDna.Integration;
using System;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;
using Cyredor.Compute.DesktopUtils;
using System.IO;

namespace Cyredor.Compute.Excel
{
    // HOW TO MAKE AN EXCEL CUSTOM FUNCTION
    //        1. [ExcelFunction] attribute before the function (and under the class)
    //        2. comma-separated list inputs

    public class HTML
    {

        /// <summary>
        /// The simplest way to combine two or more html file.
        /// 
        /// Inputs should be:
        /// - output file name (and path): text
        /// - input file paths: text
        /// </summary>
        [ExcelFunction(
            Name = "DrameZo.HTML.Combine",
            Description = "Combine HTML files"
            )]
        public static string Combine(
            [ExcelArgument(Description = "Output filepath")] string outputPath,
            [ExcelArgument(Description = "Input filepath #1")] string inputPath1,
            [ExcelArgument(Description = "Input filepath #2")] string inputPath2,
            [ExcelArgument(Description = "Input filepath #3 (optional)")] object inputPath3,
            [ExcelArgument(Description = "Input filepath #4 (optional)")] object inputPath4,
            [ExcelArgument(Description = "Input filepath #5 (optional)")] object inputPath5,
            [ExcelArgument(Description = "Input filepath #6 (optional)")] object inputPath6,
            [ExcelArgument(Description = "Input filepath #7 (optional)")] object inputPath7,
            [ExcelArgument(Description = "Input filepath #8 (optional)")] object inputPath8,
            [ExcelArgument(Description = "Input filepath #9 (optional)")] object inputPath9,
            [ExcelArgument(Description = "Input filepath #10 (optional)")] object inputPath10,
            [ExcelArgument(Description = "Input filepath #11 (optional)")] object inputPath11,
            [ExcelArgument(Description = "Input filepath #12 (optional)")] object inputPath12,
            [ExcelArgument(Description = "Input filepath #13 (optional)")] object inputPath13,
            [ExcelArgument(Description = "Input filepath #14 (optional)")] object inputPath14,
            [ExcelArgument(Description = "Input filepath #15 (optional)")] object inputPath15,
            [ExcelArgument(Description = "Input filepath #16 (optional)")] object inputPath16,
            [ExcelArgument(Description = "Input filepath #17 (optional)")] object inputPath17,
            [ExcelArgument(Description = "Input filepath #18 (optional)")] object inputPath18,
            [ExcelArgument(Description = "Input filepath #19 (optional)")] object inputPath19,
            [ExcelArgument(Description = "Input filepath #20 (optional)")] object inputPath20
            )
        {
            // One try covers every step, so the cell shows either the output path or a message.
            try
            {
                // The extension is forced to .html whatever was typed: "report.txt" and "report"
                // both become "report.html", and this changed path is what the cell finally shows.
                outputPath = Path.ChangeExtension(outputPath, "html");

                var inputPaths = new List<string>() { inputPath1, inputPath2};
                // Keep adding arguments to this list for each input possible

                foreach (var path in new List<object>() { inputPath3, inputPath4, inputPath5, inputPath6, inputPath7, inputPath8, inputPath9, inputPath10, inputPath11, inputPath12, inputPath13, inputPath14, inputPath15, inputPath16, inputPath17, inputPath18, inputPath19, inputPath20})
                {
                    // Gaps are allowed: giving #3 and #5 but not #4 yields [#1, #2, #3, #5]. A
                    // number or an empty-cell reference is not a string, so it throws and becomes
                    // the returned message.
                    var (isGiven, argPath) = Helpers.ParseOptional<string>(path);
                    if (isGiven)
                    {
                        inputPaths.Add(argPath);
                    }
                }

                // Throws when the calling workbook has never been saved, stopping before the
                // combine runs.
                var workingFolder = FileSystem.CurrentFolder();

                Cyredor.Compute.DesktopUtils.HTML.Combine(outputPath, inputPaths, workingFolder);
                return outputPath;
            }
            catch (Exception error)
            {
                // A string rather than an ExcelError lets the user read why the combine failed
                // directly in the cell.
                return error.Message;
            }
        }
    }
}
