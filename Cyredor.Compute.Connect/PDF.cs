using System.Diagnostics.CodeAnalysis;
using System.Text;
using Newtonsoft.Json;

namespace Cyredor.Compute.Connect;

/// <summary>
///     Implements calls to PDF service
/// </summary>
public static class PDF
{
    /// <summary>
    ///     Create a PDF using the given arguments
    /// </summary>
    /// <param name="directory">
    ///     Directory where you wish to save the PDF
    /// </param>
    /// <param name="filename">
    ///     Filename (without '.pdf') of the PDF you wish to create.
    /// </param>
    /// <param name="html">
    ///     HTML content which will be converted to the PDF format.
    /// </param>
    /// <param name="connection">
    ///     The active authenticated <see cref="Connection"></see> object.
    /// </param>
    /// <param name="header">
    ///     An optional <see cref="HeaderDetails"></see> object which specifies extra
    ///     header details and localisation to be used.
    /// </param>
    /// <param name="overwrite">
    ///     Whether or not to overwrite an existing PDF with the same filename and at the same
    ///     location.
    /// </param>
    /// <returns>
    ///     Nothing..
    /// </returns>
    public static async Task Create(
        string directory,
        string filename,
        string html,
        Connection connection,
        HeaderDetails? header = null,
        bool overwrite = false
    )
    {
        // argument validation
        if (string.IsNullOrEmpty(directory) || string.IsNullOrEmpty(filename))
        {
            throw new ArgumentException("Directory and filename cannot be blank");
        }

        // Path.GetExtension returns "" when there is no dot, so "report" gets .pdf appended. This
        // comparison is case-sensitive, while the overload below lowercases.
        var extension = Path.GetExtension(filename);

        if (extension == "")
        {
            filename += ".pdf";
        }
        else if (extension != ".pdf")
        {
            throw new ArgumentException(
                "Filename extension must be '.pdf' entered value was '" + extension + "'"
            );
        }

        // The other overload does the remaining checks, including the overwrite check.
        await Create(Path.Combine(directory, filename), html, connection, header, overwrite);
    }

    /// <summary>
    ///     Create a PDF using the given arguments
    /// </summary>
    /// <param name="path">
    ///     Path of the PDF file to be created
    /// </param>
    /// <param name="html">
    ///     HTML content which will be converted to the PDF format.
    /// </param>
    /// <param name="connection">
    ///     The active authenticated <see cref="Connection"></see> object.
    /// </param>
    /// <param name="header">
    ///     An optional <see cref="HeaderDetails"></see> object which specifies extra
    ///     header details and localisation to be used.
    /// </param>
    /// <param name="overwrite">
    ///     Whether or not to overwrite an existing PDF with the same filename and at the same
    ///     location.
    /// </param>
    /// <returns>
    ///     Nothing.
    /// </returns>
    public static async Task Create(
        string path,
        string html,
        Connection connection,
        HeaderDetails? header = null,
        bool overwrite = false
    )
    {
        // The caller's HeaderDetails object is changed below: blank Author and Date get filled in.
        header ??= new HeaderDetails(); // sets using default header if header == null - purely for backwards compability

        // Called only so that an invalid path throws here, before the network request; the result
        // is thrown away.
        Path.GetFullPath(path);

        // The existence check runs before the PDF is requested, so a clash fails without a network
        // call. A file created in the meantime is still overwritten by File.Create.
        if (!overwrite && File.Exists(path))
        {
            throw new ArgumentException("File already exists at location - '" + path + "'");
        }

        //try getting the file extension after the final '\' character in the path string.
        var extension = Path.GetExtension(path);

        if (extension.ToLower() != ".pdf")
        {
            throw new ArgumentException("File extension must be '.pdf'");
        }

        // Prepare arguments for PDF
        if (string.IsNullOrEmpty(header.Author))
        {
            // Turns "first.last" into "first last".
            header.Author = Environment.UserName.Replace(".", " ");
        }

        if (string.IsNullOrEmpty(header.Date))
        {
            // This uses the local machine's culture, so the date format depends on the host.
            header.Date = DateTime.Now.ToShortDateString();
        }

        // These keys are the field names the PDF service expects, so they must not be renamed.
        Dictionary<string, object> newArgs =
            new()
            {
                ["name"] = header.Author,
                ["job_no"] = header.JobNumber,
                ["rev"] = header.Rev,
                ["member_loc"] = header.MemberLocation,
                ["job_title"] = header.JobTitle,
                ["drg_ref"] = header.DrawingReference,
                ["chkd"] = header.CheckedBy,
                ["date"] = header.Date,
                ["locale"] = header.Locale.ToString(),
                ["drameZoReport_HTML"] = html,
            };

        var body = JsonConvert.SerializeObject(newArgs);

        // Get the url of the pdf conversion service
        var pdfserviceurl = File.Exists(Config.PdfServiceFilePath) ? File.ReadAllText(Config.PdfServiceFilePath).Trim() : "https://compute-web-pdf.example/";

        // The client is shared, so the Authorization header goes on this request alone.
        var HttpClient = Client.HTTP.Value;

        var accessToken = await connection.GetAccessToken();
        var jsonContent = new StringContent(body, Encoding.UTF8, "application/json");
        using var request = new HttpRequestMessage(HttpMethod.Post, pdfserviceurl) { Content = jsonContent };
        request.Headers.Authorization =
            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
        var response = await HttpClient.SendAsync(request);

        // handle if the result was not successful
        if (!response.IsSuccessStatusCode)
        {
            // The response body is put into the message to help with diagnosis.
            var responseContent = await response.Content.ReadAsStringAsync();
            throw new Exception(
                $"Failed with status code {response.StatusCode}. Content: {responseContent}"
            );
        }

        // create the directory if it doesn't already exist (this doesn't crash if directory already exists)
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);

        // save the pdf contents on stream to output path
        using var fileStream = File.Create(path);
        await using var content = await response.Content.ReadAsStreamAsync();

        // A synchronous copy; the file is written only once the service call has succeeded.
        content.CopyTo(fileStream);
    }

    /// <summary>
    /// The name is sent as lowercase text, e.g. "en".
    /// </summary>
    public enum Locale
    {
        en,
        de,
    }

    public class HeaderDetails
    {
        /// <summary>
        ///     This determines the text for DateLabel, NameLabel, and also the position of
        ///     JobRefLabel in the resulting PDF.
        /// </summary>
        public Locale Locale { get; set; }

        /// <summary>
        ///     Text in "Name" cell
        /// </summary>
        public string Author { get; set; } = string.Empty;

        /// <summary>
        ///     Text in "chkd" cell
        /// </summary>
        public string CheckedBy { get; set; } = string.Empty;

        /// <summary>
        ///     Text in "Date" cell
        /// </summary>
        public string Date { get; set; } = string.Empty;

        /// <summary>
        ///     Text in "Job Number" cell
        /// </summary>
        public string JobNumber { get; set; } = string.Empty;

        /// <summary>
        ///     Text in "Job Title" cell
        /// </summary>
        public string JobTitle { get; set; } = string.Empty;

        /// <summary>
        ///     Text in "Rev" cell
        /// </summary>
        public string Rev { get; set; } = string.Empty;

        /// <summary>
        ///     Text in "Member/Location" cell
        /// </summary>
        public string MemberLocation { get; set; } = string.Empty;

        /// <summary>
        ///     Text in "Drawing reference" cell
        /// </summary>
        public string DrawingReference { get; set; } = string.Empty;
    }
}
