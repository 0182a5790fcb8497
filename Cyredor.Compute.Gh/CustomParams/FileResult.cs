/*
 * Holds the name, extension and download address of a remote file, built from a result file item,
 * a URI string or another instance, or filled by JSON through the private constructor.
 * DownloadAsync fetches the bytes through FileIO and writes them to a local path.
 * GetComputeFileAsync fetches the same bytes and wraps them in a ComputeFile named FileName plus
 * FileType. Both fetches pass the URI's OriginalString, so the address is used exactly as it was
 * given.
 */
using Cyredor.Compute.Connect;
using Cyredor.Compute.DotNetSdk.FileIO;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Cyredor.Compute.Gh.CustomParams
{
    public class FileResult
    {
        public string FileName;
        public string FileType;
        public Uri DownloadUri;
        /// <summary>
        /// FileType includes the dot. FileName "report" with FileType ".csv" gives
        /// "DrameZoFile: report.csv".
        /// </summary>
        public string FullName { get => "DrameZoFile: " + FileName + FileType; }

        public FileResult(DotNetSdk.DrameZoResultFileItem fileItem)
        {
            this.FileName = fileItem.FileName;
            this.FileType = fileItem.FileType;
            this.DownloadUri = fileItem.FileLink;
        }

        /// <summary>
        /// Name and extension come from LocalPath, so a query string is left out:
        /// ".../out/report.csv?sig=x" gives FileName "report" and FileType ".csv". A relative or
        /// malformed string makes the Uri constructor throw.
        /// </summary>
        public FileResult(string fileUri)
        {
            this.DownloadUri = new Uri(fileUri);
            this.FileName = System.IO.Path.GetFileNameWithoutExtension(DownloadUri.LocalPath);
            this.FileType = System.IO.Path.GetExtension(DownloadUri.LocalPath);
        }

        /// <summary>
        /// Copies the three fields, so the copy shares the same immutable Uri object;
        /// GH_FileResult.Duplicate relies on this.
        /// </summary>
        public FileResult(FileResult fileResult)
        {
            this.FileName = fileResult.FileName;
            this.FileType = fileResult.FileType;
            this.DownloadUri = fileResult.DownloadUri;
        }

        /// <summary>
        /// Newtonsoft.Json creates an empty instance through this constructor and then sets the
        /// public fields when a GH_FileResult is read back.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        private FileResult()
        {
        }

        /// <summary>
        /// The path is checked before any network access, and the method returns that same path.
        /// File.WriteAllBytes replaces any file already at the path.
        /// </summary>
        public async Task<string> DownloadAsync(string downloadPath)
        {
            // for computation or logging output, file path by default will be null in grasshopper component output
            if (string.IsNullOrEmpty(downloadPath))
            {
                throw new Exception("Error: file path cannot be null when using file outputs");
            }

            try
            {
                var byteContent = await FileIO.GetFileFromBlobAsync(DownloadUri.OriginalString);
                File.WriteAllBytes(downloadPath, byteContent);
                return downloadPath;
            }
            catch
            {
                throw;
            }
        }

        public async Task<ComputeFile> GetComputeFileAsync()
        {
            if (string.IsNullOrEmpty(DownloadUri.OriginalString))
            {
                throw new Exception("Error: file path cannot be null when using file outputs");
            }

            try
            {
                var byteContent = await FileIO.GetFileFromBlobAsync(DownloadUri.OriginalString);
                return new ComputeFile(byteContent, FileName + FileType);
            }
            catch
            {
                throw;
            }
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
