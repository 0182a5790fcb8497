using Newtonsoft.Json;
using Cyredor.Compute.Models;
using Cyredor.Compute.Connect.Sas;
using Cyredor.Compute.DotNetSdk;
using Cyredor.Compute.Connect.Internal;
using Cyredor.Compute.DotNetSdk.FileIO;
using Cyredor.Compute.DotNetSdk.FileIO.Internal;
using Cyredor.Compute.DotNetSdk.FileIO.Interfaces;

namespace Cyredor.Compute.Connect;

public static class FileIO
{
    /// <summary>
    ///     Gets a file from a blob
    /// </summary>
    /// <param name="response">
    ///     The url of the file to get, this should include the SAS token
    /// </param>
    /// <returns>
    ///     A byte array of the file contents
    /// </returns>
    public static async Task<byte[]> GetFileFromBlobAsync(string response)
    {
        // Each call builds and disposes its own client, so concurrent downloads from the batch
        // method never share one. If the download throws, Dispose on the next line is not reached.
        var httpClient = new HttpClient();
        // The URL carries its own SAS token, so no authorization header is added here.
        var downloadedData = await httpClient.GetByteArrayAsync(response);
        httpClient.Dispose();
        return downloadedData;
    }

    /// <summary>
    ///     Gets multiple files from blobs
    /// </summary>
    /// <param name="response">
    ///     A list of urls to get, this should include the SAS tokens
    /// </param>
    /// <returns>
    ///     A list of the file contents in the same order as the urls.
    /// </returns>
    public static async Task<List<byte[]>> BatchGetFileFromBlobAsync(string response)
    {
        // Convert the response to a list of strings
        var responseList = JsonConvert.DeserializeObject<List<string>>(response);

        // Get a list of the tasks to download the blobs
        var blobList = responseList.Select(l => GetFileFromBlobAsync(l));

        // wait for all tasks to be completed
        return (await Task.WhenAll(blobList)).ToList();
    }

    /// <summary>
    /// Overloads differ only in how the calc is found and whether inputs arrive as a dictionary or
    /// a JSON string; all of them end in FindAndUploadFilesBase.
    /// </summary>
    public static async Task<Dictionary<string, object>> FindAndUploadFiles(
        Connection connection,
        Calc calc,
        Dictionary<string, object> inputs,
        bool isBatch
    )
    {
        return await FindAndUploadFilesBase(connection, calc, inputs, isBatch);
    }

    public static async Task<Dictionary<string, object>> FindAndUploadFiles(
        Connection connection,
        string persistentCalcId,
        Dictionary<string, object> inputs,
        bool isBatch
    )
    {
        // Only the first calc returned for the persistent id is used; an empty result makes
        // calcs[0] throw.
        var calcs = await Call.GetCalcsByPersistentCalcIdAsync(
            connection,
            persistentCalcId,
            true,
            "io"
        );
        return await FindAndUploadFilesBase(connection, calcs[0], inputs, isBatch);
    }

    public static async Task<Dictionary<string, object>> FindAndUploadFiles(
        Connection connection,
        int calcId,
        Dictionary<string, object> inputs,
        bool isBatch
    )
    {
        var calc = await Call.GetCalcAsync(connection, calcId, true);
        return await FindAndUploadFilesBase(connection, calc, inputs, isBatch);
    }

    /// <summary>
    /// String-body overloads round-trip through JSON, so values come back as Newtonsoft types
    /// rather than the caller's original objects.
    /// </summary>
    public static async Task<string> FindAndUploadFiles(
        Connection connection,
        string persistentCalcId,
        string body,
        bool isBatch
    )
    {
        var calcs = await Call.GetCalcsByPersistentCalcIdAsync(
            connection,
            persistentCalcId,
            true,
            "io"
        );

        var bodyObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(body);
        return JsonConvert.SerializeObject(
            await FindAndUploadFilesBase(connection, calcs[0], bodyObj, isBatch)
        );
    }

    public static async Task<string> FindAndUploadFiles(
        Connection connection,
        int calcId,
        string body,
        bool isBatch
    )
    {
        var calc = await Call.GetCalcAsync(connection, calcId, true);

        var bodyObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(body);
        return JsonConvert.SerializeObject(
            await FindAndUploadFilesBase(connection, calc, bodyObj, isBatch)
        );
    }

    /// <summary>
    /// Uploads every file-typed input present in inputs and swaps its value for a FileParam that
    /// names the uploaded file and the shared folder. Inputs with no matching key are left out and
    /// never uploaded. Other keys are copied unchanged.
    /// </summary>
    public static async Task<Dictionary<string, object>> FindAndUploadFilesBase(
        Connection connection,
        Calc calc,
        Dictionary<string, object> inputs,
        bool isBatch
    )
    {
        // Check if there are any file inputs
        if (!calc.CheckForFileInputs())
        {
            // The original dictionary is returned as is, not a copy, when the calc has no file
            // inputs.
            return inputs;
        }

        // Converting back to a Dictionary<string, object> because setting values on ExpandoObject doesn't work when destructured with stuff like Spklit
        var newInputs = inputs.ToDictionary(entry => entry.Key, entry => entry.Value);

        // One controller per call keeps uploaded names unique within this folder, so two inputs
        // both named a.txt become a.txt and a(1).txt.
        var fileNameController = new FileNameController();

        // Get the folder access from TSC
        // The directory client won't have the correct permissions to read the file if it was passed this way over SAS
        var sasFolderAccessJson = await Call.GenericAsync(
            connection,
            "calcrecords/InputUploadLink"
        );
        // A single folder is requested per call, and all files of this call land in it.
        var sasFolderAccess = JsonConvert.DeserializeObject<SasFolderAccess>(sasFolderAccessJson);

        // Get the data lake directory client using the appropriate SAS token
        var fileSystemClient = new Azure.Storage.Files.DataLake.DataLakeServiceClient(
            sasFolderAccess.SasUri
        ).GetFileSystemClient(sasFolderAccess.ContainerType.ToString());
        // Every file in this call goes into this one directory; no sub-folder is made per input.
        var directoryClient = fileSystemClient.GetDirectoryClient(sasFolderAccess.FolderName);

        // Iterate all inputs (for now...)
        foreach (var input in calc.Inputs)
        {
            if (
                input.CheckFile()
                && newInputs.TryGetValue(input.Name, out var dstType)
            ) // For now we'll upload files for every input of type File
            {
                // In batch mode a list value is read as one file per batch item, and it is
                // replaced by a List of FileParam in the same order.
                if (isBatch && dstType is IEnumerable<object> enumerable)
                {
                    var fileParamValues = new List<FileParam>();
                    foreach (var item in enumerable)
                    {
                        string uploadedFile;
                        // A list read from a JSON body holds JSON values; their text is the path.
                        switch (item is Newtonsoft.Json.Linq.JValue jValue ? jValue.Value : item)
                        {
                            case string fileString:
                            {
                                uploadedFile = await GetFile(
                                    fileString,
                                    directoryClient,
                                    fileNameController
                                );
                                break;
                            }
                            case IBaseComputeFile baseComputeFile:
                            {
                                uploadedFile = await GetFile(
                                    baseComputeFile,
                                    directoryClient,
                                    fileNameController
                                );
                                break;
                            }
                            default:
                            {
                                // One item of an unsupported type aborts the whole call; files
                                // already uploaded stay in the folder.
                                throw new Exception(
                                    "Batch file inputs must be either of type string or IBaseComputeFile"
                                );
                            }
                        }

                        fileParamValues.Add(
                            new FileParam(uploadedFile, sasFolderAccess.FolderName)
                        );
                    }

                    newInputs[input.Name] = fileParamValues;
                }
                else
                {
                    // A string value is read as a local path. In batch mode, a value that is not a
                    // list also ends up here.
                    switch (dstType)
                    {
                        // Get file from the local path, and just give back the file path - no recursive loop
                        case string fileString:
                        {
                            var uploadedFile = await GetFile(
                                fileString,
                                directoryClient,
                                fileNameController
                            );
                            newInputs[input.Name] = new FileParam(
                                uploadedFile,
                                sasFolderAccess.FolderName
                            );
                            break;
                        }
                        // If it's one of our IBaseComputeFile classes, use it for the metadata
                        case IBaseComputeFile baseComputeFile:
                        {
                            var uploadedFile = await GetFile(
                                baseComputeFile,
                                directoryClient,
                                fileNameController
                            );
                            newInputs[input.Name] = new FileParam(
                                uploadedFile,
                                sasFolderAccess.FolderName
                            );
                            break;
                        }
                        default:
                        {
                            throw new Exception(
                                "File inputs must be either of type string or IBaseComputeFile"
                            );
                        }
                    }
                }
            }
        }

        return newInputs;
    }

    private static async Task<string> GetFile(
        string filePath,
        Azure.Storage.Files.DataLake.DataLakeDirectoryClient directoryClient,
        FileNameController fileNameController
    )
    {
        // The file must exist and be readable locally; otherwise File.OpenRead throws before any
        // upload starts.
        await using var fileStream = File.OpenRead(filePath);
        var fileName = fileNameController.GetFileName(Path.GetFileName(filePath));
        var dataLakeFileClient = directoryClient.GetFileClient(fileName);

        // Overwrite matters only across calls; within a call the controller already keeps names
        // distinct.
        await dataLakeFileClient.UploadAsync(fileStream, overwrite: true);
        fileStream.Close();

        return fileName;
    }

    private static async Task<string> GetFile(
        IBaseComputeFile computeFile,
        Azure.Storage.Files.DataLake.DataLakeDirectoryClient directoryClient,
        FileNameController fileNameController
    )
    {
        // Only the last path segment of the compute file's name is kept, so any folders in it
        // never reach the upload.
        var fileName = fileNameController.GetFileName(
            Path.GetFileName(computeFile.GetFileName())
        );
        var dataLakeClient = directoryClient.GetFileClient(fileName);

        // The stream from GetStream is not disposed here.
        await dataLakeClient.UploadAsync(computeFile.GetStream(), overwrite: true);

        return fileName;
    }
}
