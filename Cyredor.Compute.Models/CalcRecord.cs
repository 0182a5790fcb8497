namespace Cyredor.Compute.Models;

using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyredor.Compute.DotNetSdk;
using Newtonsoft.Json;
using Cyredor.Compute.DotNetSdk.FileIO;
using Cyredor.Compute.DotNetSdk.FileIO.Interfaces;
using System.Net.Http;
using IO = System.IO;

/// <summary>
/// Represents an Cyredor Compute Output
/// </summary>
[Serializable]
public class CalcRecord
{
    /// <summary>
    /// Primary key for CalcOutput entries in the DB
    /// </summary>
    public int CalcRecordId { get; set; }

    /// <summary>
    /// Value given to Micro Service as input to calculation, typically JSON
    /// </summary>
    public string Body { get; set; }

    /// <summary>
    /// Output from Micro Service Calculation, can be NULL if it caused an error, typically JSON
    /// </summary>
    public string Output { get; set; }

    /// <summary>
    /// Date that the compute was run
    /// </summary>
    public DateTimeOffset Date { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Job number for synchronous calls. This is only used for manual calls with no CI/CD.
    /// </summary>
    public string JobNumber { get; set; }

    /// <summary>
    /// Number of computes run, > 1 for a batch call
    /// </summary>
    /// 
    public int Count { get; set; } = 1;

    /// <summary>
    /// Foreign key of client that created the output
    /// </summary>
    public int ClientId { get; set; }

    /// <summary>
    /// Client that created the output
    /// </summary>
    public Client Client { get; set; }

    /// <summary>
    /// Foreign key of calculation used to create output
    /// </summary>
    [Required]
    public int CalcId { get; set; }

    /// <summary>
    /// Calculation used to create output
    /// </summary>
    public Calc Calc { get; set; }

    /// <summary>
    /// Foreign key of user that called the compute result
    /// </summary>
    [Required]
    public int UserId { get; set; }

    /// <summary>
    /// User that called the compute result
    /// </summary>
    public User User { get; set; }

    /// <summary>
    /// Downloads result file when Output is a url. This only works for single file output.
    /// </summary>
    /// <returns></returns>
    /// <exception cref="UriFormatException"></exception>
    /// <exception cref="Exception"></exception>
    public async Task<byte[]> DownloadFile()
    {
        // Output must hold a single absolute URL here; a batch or JSON result is rejected before
        // any request is made.
        Uri uriResult;

        try
        {
            uriResult = new Uri(Output);
        }
        catch (UriFormatException)
        {
            // Rethrown with a message that tells the caller why parsing failed, since the plain
            // URI error does not mention Output.
            throw new UriFormatException("Output was not a url. This method can only be run when the result is a single file output url");
        }

        // A client is created per call and disposed after the download, also when it throws.
        using var httpClient = new HttpClient();
        var files = await GetFileBytesAsync(uriResult, httpClient);

        return files;
    }

    /// <summary>
    /// Every failure is wrapped in a plain Exception, so callers catch one type and read
    /// InnerException to tell HTTP errors from cancellation.
    /// </summary>
    private static async Task<byte[]> GetFileBytesAsync(Uri uri, HttpClient httpClient)
    {
        try
        {
            var files = await httpClient.GetByteArrayAsync(uri);
            return files;
        }
        catch (HttpRequestException e)
        {
            throw new Exception("Invalid HTTP response when downloading file", e);
        }
        catch (OperationCanceledException e)
        {
            // Timeouts from HttpClient surface as OperationCanceledException, so they also end up
            // with this message.
            throw new Exception("The download file operation was cancelled", e);
        }
        catch (Exception e)
        {
            throw new Exception("Failed to download file", e);
        }
    }

    /// <summary>
    /// Parse output into BatchResult and possibly download output files
    /// </summary>
    /// <param name="downloadFiles">Optional, download output file links</param>
    /// <returns></returns>
    public async Task<List<DrameZoResult>?> ParseBatchOutputAsync(bool downloadFiles = false)
    {
        // Output must be a JSON array; a null or "null" Output makes batchResults null and the
        // loop below throws.
        var batchResults = JsonConvert.DeserializeObject<List<DrameZoResult>?>(Output);

        // One client is shared by every file download in the batch and disposed when the method
        // returns.
        using var httpClient = new HttpClient();

        foreach (var batchResult in batchResults)
            await ParseSingleOutputAsync(batchResult, httpClient, downloadFiles);

        return batchResults;
    }

    /// <summary>
    /// Parse output into DrameZoResult and possibly download output files
    /// </summary>
    /// <param name="downloadFiles">Optional, download output file links</param>
    /// <returns></returns>
    public async Task<DrameZoResult?> ParseOutputAsync(bool downloadFiles = false)
    {
        // A JSON object is expected; a null result is passed on and only fails if downloadFiles is
        // true.
        var parsedResult = JsonConvert.DeserializeObject<DrameZoResult?>(Output);

        using var httpClient = new HttpClient();

        await ParseSingleOutputAsync(parsedResult, httpClient, downloadFiles);

        return parsedResult;
    }

    private async Task<DrameZoResult?> ParseSingleOutputAsync(DrameZoResult? drameZoResult, HttpClient httpClient, bool downloadFiles = false)
    {
        // With downloadFiles false the result is returned untouched and no request is made, so a
        // null result is returned as null.
        if (downloadFiles)
            foreach (var result in drameZoResult.DrameZoResultFileItems)
                result.FileData = await DownloadFile(result.FileLink, httpClient);

        return drameZoResult;
    }

    /// <summary>
    /// The file name is the last path segment of the link, e.g. a link ending in /out/report.pdf
    /// gives "report.pdf"; any query string is ignored.
    /// </summary>
    private static async Task<IBaseComputeFile> DownloadFile(Uri uri, HttpClient httpClient)
    {
        var fileData = await GetFileBytesAsync(uri, httpClient);
        var fileName = IO.Path.GetFileName(uri.LocalPath);

        return new ComputeFile(fileData, fileName);
    }

    /// <summary>
    /// Deserializes Output property into the class given
    /// </summary>
    /// <typeparam name="T">Class in which you want to deserialize Output property into</typeparam>
    /// <returns></returns>
    public T ParseOutput<T>()
    {
        var result = JsonConvert.DeserializeObject<T>(Output);
        return result;
    }

    /// <summary>
    /// Tries three shapes in turn: a list of results, a single result, then any JSON, always
    /// returning a list.
    /// </summary>
    public List<object> ParseOutput()
    {
        // TypeNameHandling.None keeps $type fields in Output from choosing which .NET types get
        // created.
        var settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None
        };

        try
        {
            try
            {
                var batchResults = JsonConvert.DeserializeObject<List<DrameZoResult>>(Output, settings);

                foreach (var batchResult in batchResults)
                {
                    // A JSON array of unrelated objects can deserialize with this field null, so
                    // that is treated as a mismatch to reach the single-result path.
                    if (batchResult.DrameZoResultItems == null) throw new JsonSerializationException("DrameZoResultItems field null");
                }

                return batchResults.Cast<object>().ToList();

            }
            catch (JsonSerializationException)
            {
                // Reached both when Output is not an array and when an array lacked result items;
                // an array here throws again and falls to the generic parse.
                var parsedResult = JsonConvert.DeserializeObject<DrameZoResult>(Output, settings);

                if (parsedResult.DrameZoResultItems == null) throw new JsonSerializationException("DrameZoResultItems field null");

                var listResults = new List<DrameZoResult>() { parsedResult };
                return listResults.Cast<object>().ToList();
            }
        }
        catch (JsonSerializationException)
        {
            // The generic fallback accepts any valid JSON; malformed JSON still throws from
            // JToken.Parse.
            var result = ToObject(Newtonsoft.Json.Linq.JToken.Parse(Output));

            // A top-level array is returned as is rather than nested inside another list.
            if (result is List<object> objectList) return objectList;
            return new List<object>() { result };
        }

    }

    /// <summary>
    /// Turns a JToken tree into plain dictionaries, lists and primitive values so callers need no
    /// Json.NET types.
    /// </summary>
    private static object ToObject(Newtonsoft.Json.Linq.JToken token)
    {
        switch (token.Type)
        {
            case Newtonsoft.Json.Linq.JTokenType.Object:
                return token.Children<Newtonsoft.Json.Linq.JProperty>()
                            .ToDictionary(prop => prop.Name,
                                          prop => ToObject(prop.Value));

            case Newtonsoft.Json.Linq.JTokenType.Array:
                return token.Select(ToObject).ToList();

            default:
                // Any non-container token is a JValue, so the cast holds; a JSON null gives a null
                // element.
                return ((Newtonsoft.Json.Linq.JValue)token).Value;
        }
    }
}
