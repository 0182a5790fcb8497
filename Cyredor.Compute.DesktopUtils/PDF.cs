/*
 * Concatenates PDF files page by page, and maps a locale string to the PDF locale used by the
 * connection library.
 */
using Cyredor.Compute.Connect;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Serilog;

namespace Cyredor.Compute.DesktopUtils;

public static class PDF
{
    public static void Combine(string outputPath, List<string> inputPaths)
    {
        // Paths only get the .pdf extension; unlike the HTML merge, relative paths are not
        // resolved against a root.
        var outpath = ValidPdfPath(outputPath);
        PdfDocument outputDocument = new PdfDocument();

        foreach (var file in inputPaths)
        {
            var inpath = ValidPdfPath(file);
            // Import mode is what lets these pages be added to another PdfDocument; pages are
            // appended in input-list order.
            PdfDocument inputDocument = PdfReader.Open(inpath, PdfDocumentOpenMode.Import);
            for (int i = 0; i < inputDocument.PageCount; i++)
            {
                PdfPage page = inputDocument.Pages[i];
                outputDocument.AddPage(page);
            }
        }

        outputDocument.Save(outpath);
    }

    private static string ValidPdfPath(string path)
    {
        return Helpers.AddPathEnding(path, "pdf");
    }

    public static Connect.PDF.Locale StringToLocale(string locale)
    {
        Connect.PDF.Locale result = Connect.PDF.Locale.en;
        // Case and surrounding spaces are ignored, so " DE " maps to de, while any other value,
        // such as fr, gives en.
        locale = locale.ToLower().Trim();
        if (locale == "de")
        {
            result = Connect.PDF.Locale.de;
        }
        else
        {
            result = Connect.PDF.Locale.en;
        }

        return result;
    }
}
