// Stand-in for the PDF service: lays the posted header fields and the report's text out on A4
// pages with PDFsharp.
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;

namespace Cyredor.Compute.Stubs.ComputeApi;

public static class Pdf
{
    public static byte[] Make(JObject fields)
    {
        if (GlobalFontSettings.FontResolver == null && !OperatingSystem.IsWindows()) GlobalFontSettings.FontResolver = new FailsafeFontResolver();
        var document = new PdfDocument();
        var font = new XFont("Arial", 10);
        var header = string.Join("   ", new[] { "job_no", "job_title", "member_loc", "drg_ref", "rev", "name", "chkd", "date", "locale" }
            .Select(k => $"{k}: {fields[k]}"));
        var html = (string?)fields["drameZoReport_HTML"] ?? "";
        var text = System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "<(br|/p|/div|/h\\d|/tr)[^>]*>", "\n", RegexOptions.IgnoreCase), "<[^>]+>", ""));
        var lines = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
        for (int first = 0; first == 0 || first < lines.Count; first += 60)
        {
            var page = document.AddPage();
            using var graphics = XGraphics.FromPdfPage(page);
            var formatter = new XTextFormatter(graphics);
            formatter.DrawString(header, font, XBrushes.Black, new XRect(40, 30, page.Width.Point - 80, 40));
            formatter.DrawString(string.Join("\n", lines.Skip(first).Take(60)), font, XBrushes.Black, new XRect(40, 80, page.Width.Point - 80, page.Height.Point - 120));
        }
        using var stream = new MemoryStream();
        document.Save(stream);
        return stream.ToArray();
    }
}
