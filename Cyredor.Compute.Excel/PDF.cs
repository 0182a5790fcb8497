/*
 * Exposes two Excel worksheet functions for PDF output. PrintToPDF fills in defaults for its
 * optional arguments and hands RunPrint to ExcelAsyncUtil.Run. The cell shows #N/A while the job
 * runs, then either the PDF path or an error message. RunPrint resolves both paths against the
 * workbook folder, keeps only the body markup of the HTML file, packs the title-block values into
 * one header object and waits for Connect.PDF.Create to finish. Combine gathers two to twenty
 * input paths in argument order and merges them into one PDF through DesktopUtils.PDF.Combine.
 */
using ExcelDna.Integration;
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Cyredor.Compute.DesktopUtils;
using static Cyredor.Compute.DesktopUtils.Logging;

namespace Cyredor.Compute.Excel
{
  public class PDF
  {
    /// <summary>
    /// Converts HTML to PDF.
    /// </summary>
    /// <param name="html">Filepath to HTML that will be rendered to PDF by DrameZo PDF generation service</param>
    /// <param name="pdf">Filepath for newly created PDF</param>
    /// <param name="author">Author name as printed on headed sheet (keep short)</param>
    /// <param name="overwrite">Whether to overwrite existing files</param>
    /// <param name="jobNumber">(Optional) Job number</param>
    /// <param name="jobTitle">(Optional) Job title</param>
    /// <param name="rev">(Optional) Revision</param>
    /// <param name="checkedBy">(Optional) Checked by</param>
    /// <param name="drawingReference">(Optional) Drawing reference</param>
    /// <param name="memberLocation">(Optional) Member location</param>
    /// <param name="locale">(Default = en) Language for title block. Options are: en, de</param>
    [ExcelFunction(Name = "DrameZo.PDF.PrintToPDF", Description = "Print HTML to PDF")]
    public static object PrintToPDF(
      [ExcelArgument("Filepath to HTML that will be rendered to PDF by DrameZo PDF generation service")] string html,
      [ExcelArgument("Filepath for newly created PDF")] string pdf,
      [ExcelArgument("Author name as printed on headed sheet (keep short)")] string author,
      [ExcelArgument("Whether to overwrite existing files")] bool overwrite,
      [ExcelArgument("(Optional) Job number")] string jobNumber,
      [ExcelArgument("(Optional) Job title")] string jobTitle,
      [ExcelArgument("(Optional) Revision")] string rev,
      [ExcelArgument("(Optional) Checked by")] string checkedBy,
      [ExcelArgument("(Optional) Drawing reference")] string drawingReference,
      [ExcelArgument("(Optional) Member location")] string memberLocation,
      [ExcelArgument("(Default = en) Language for title block. Options are: en, de")] string locale)
    {
      // When Helpers.ReadyToGo rejects the HTML argument, the cell shows #N/A and no print job is
      // started.
      if (!Helpers.ReadyToGo(html))
        return ExcelError.ExcelErrorNA;

      string CurrentFolder = null;
      // CurrentFolder stays null when no workbook folder can be found; RunPrint passes it to
      // ValidPath as the base for relative paths.
      try
      {
        CurrentFolder = FileSystem.CurrentFolder();
      }
#pragma warning disable CS0168 // Variable is declared but never used
      catch (Exception e)
#pragma warning restore CS0168 // Variable is declared but never used
      {
        // don't worry if we don't have an active spreadsheet right now
      }

      // Empty or missing optional values become "" and locale becomes "en", so the header block
      // and the async call's argument list both get plain, stable values.
      jobNumber = string.IsNullOrEmpty(jobNumber) ? "" : jobNumber;
      jobTitle = string.IsNullOrEmpty(jobTitle) ? "" : jobTitle;
      rev = string.IsNullOrEmpty(rev) ? "" : rev;
      checkedBy = string.IsNullOrEmpty(checkedBy) ? "" : checkedBy;
      drawingReference = string.IsNullOrEmpty(drawingReference) ? "" : drawingReference;
      memberLocation = string.IsNullOrEmpty(memberLocation) ? "" : memberLocation;
      locale = string.IsNullOrEmpty(locale) ? "en" : locale;

      ExcelFunc func = delegate ()
      {
        return RunPrint(pdf, html, author, jobNumber, rev, memberLocation, jobTitle, drawingReference, checkedBy, locale, overwrite, CurrentFolder);
      };
      // ExcelDna uses this array, together with the name "RunPrint", to identify the async call. A
      // recalculation with the same values picks up the running or finished job instead of
      // starting a new print.
      var args = new object[] {
        pdf,
        html,
        author,
        jobNumber,
        rev,
        memberLocation,
        jobTitle,
        drawingReference,
        checkedBy,
        locale,
        overwrite,
        CurrentFolder
      };

      // While RunPrint is still working this returns ExcelErrorGettingData; once it finishes, a
      // later recalculation returns its string.
      object res = ExcelAsyncUtil.Run("RunPrint", args, func);
      if (res is Task<string>)
      {
        // string is quicker than object, so this should pull the value through quickly
        var t = (Task<string>)res;
        // A faulted task is reported by its inner exception's message instead of an Excel error
        // value.
        if (t.Status == TaskStatus.Faulted)
        {
          return t.Exception.InnerException.Message;
        }
      }

      if (res.Equals(ExcelError.ExcelErrorGettingData))
        return ExcelError.ExcelErrorNA;

      // On success this is the resolved PDF path; otherwise it is the message RunPrint caught.
      return res.ToString();

    }

    /// <summary>
    /// Runs synchronously on the async worker and returns the final PDF path on success or an
    /// exception message on failure. Its parameter order differs from PrintToPDF's, with pdf first.
    /// </summary>
    public static string RunPrint(
      string pdf,
      string html,
      string author,
      string jobNumber,
      string rev,
      string memberLocation,
      string jobTitle,
      string drawingReference,
      string checkedBy,
      string locale,
      bool overwrite,
      string CurrentFolder)
    {
      try
      {
        // check directory paths, expanding any relative paths using current folder
        pdf = DesktopUtils.Helpers.ValidPath(pdf, "pdf", CurrentFolder);
        html = DesktopUtils.Helpers.ValidPath(html, "html", CurrentFolder);

        // load html in HAP to sanitize
        var html_ = File.ReadAllText(html);
        HtmlDocument doc = new HtmlDocument();
        doc.LoadHtml(html_);

        // Concatenates the OuterHtml of every body element, so the service receives the body tags
        // and their content while anything in head is left out.
        string body = "";

        var mainNode = doc.DocumentNode.SelectNodes("//body");
        foreach (var item in mainNode)
        {
          body += item.OuterHtml;
        }

        // parse filepath to get "base" directory
        string fileDirectoryPath = Path.GetDirectoryName(pdf);
        // remove file extension if provided
        string fileName = Path.GetFileNameWithoutExtension(pdf);

        // Package up the various header block values into a single object to simplify arguments
        var headerDetails = new Connect.PDF.HeaderDetails()
        {
          Author = author,
          JobNumber = jobNumber,
          Rev = rev,
          MemberLocation = memberLocation,
          JobTitle = jobTitle,
          DrawingReference = drawingReference,
          CheckedBy = checkedBy,
          Locale = DesktopUtils.PDF.StringToLocale(locale)
        };

        // create pdf
        Connect.PDF.Create(fileDirectoryPath, fileName, body, Client.Connection, headerDetails, overwrite).Wait();
        // Reached only after Wait() returns. A failure inside Create arrives as an
        // AggregateException, which is handled below.
        return pdf;
      }
      catch (ArgumentException e)
      {
        // Argument errors return their message without being logged.
        return e.Message;
      }
      catch (AggregateException e)
      {
        return e.InnerException.Message;
      }
      catch (Exception e)
      {
        // Any other failure is logged before its message goes back to the cell.
        Logger.Error(e, "RunPrint problem");
        return e.Message;
      }
    }

    /// <summary>
    /// Merges the listed PDFs into outputPath and returns that path. It returns #N/A when any input
    /// is not ready, and the exception message if the merge fails.
    /// </summary>
    [ExcelFunction(Name = "DrameZo.PDF.Combine", Description = "Combine PDF files")]
    public static object Combine(
      [ExcelArgument("Output filepath")] string outputPath,
      [ExcelArgument("Input filepath #1")] string inputPath1,
      [ExcelArgument("Input filepath #2")] string inputPath2,
      [ExcelArgument("Input filepath #3 (optional)")] object inputPath3,
      [ExcelArgument("Input filepath #4 (optional)")] object inputPath4,
      [ExcelArgument("Input filepath #5 (optional)")] object inputPath5,
      [ExcelArgument("Input filepath #6 (optional)")] object inputPath6,
      [ExcelArgument("Input filepath #7 (optional)")] object inputPath7,
      [ExcelArgument("Input filepath #8 (optional)")] object inputPath8,
      [ExcelArgument("Input filepath #9 (optional)")] object inputPath9,
      [ExcelArgument("Input filepath #10 (optional)")] object inputPath10,
      [ExcelArgument("Input filepath #11 (optional)")] object inputPath11,
      [ExcelArgument("Input filepath #12 (optional)")] object inputPath12,
      [ExcelArgument("Input filepath #13 (optional)")] object inputPath13,
      [ExcelArgument("Input filepath #14 (optional)")] object inputPath14,
      [ExcelArgument("Input filepath #15 (optional)")] object inputPath15,
      [ExcelArgument("Input filepath #16 (optional)")] object inputPath16,
      [ExcelArgument("Input filepath #17 (optional)")] object inputPath17,
      [ExcelArgument("Input filepath #18 (optional)")] object inputPath18,
      [ExcelArgument("Input filepath #19 (optional)")] object inputPath19,
      [ExcelArgument("Input filepath #20 (optional)")] object inputPath20
    )
    {
      try
      {

        // The output always gets a .pdf extension: "C:\out\set.docx" becomes "C:\out\set.pdf" and
        // "set" becomes "set.pdf".
        outputPath = Path.ChangeExtension(outputPath, "pdf");

        var inputPaths = new List<string>() { inputPath1, inputPath2 };
        var optPaths = new List<object>() { inputPath3, inputPath4, inputPath5, inputPath6, inputPath7, inputPath8, inputPath9, inputPath10, inputPath11, inputPath12, inputPath13, inputPath14, inputPath15, inputPath16, inputPath17, inputPath18, inputPath19, inputPath20 };
        foreach (var f in optPaths)
        {
          // Empty optional arguments are skipped and order is kept. For example, filling inputs 1,
          // 2 and 4 while leaving 3 blank gives the list [1, 2, 4].
          var (filled, val) = Excel.Helpers.ParseOptional<string>(f);
          if (filled)
            inputPaths.Add(val);
        }

        foreach (string f in inputPaths)
        {
          // One unready input stops the whole merge before any file is written.
          if (!Helpers.ReadyToGo(f))
            return ExcelError.ExcelErrorNA;
        }

        DesktopUtils.PDF.Combine(outputPath, inputPaths);

        return outputPath;
      }
      catch (Exception e)
      {
        Logger.Error(e, "CombinePDF problem");
        return e.Message;
      }
    }
  }
}
