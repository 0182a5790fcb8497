/*
 * Plain data holder pairing a library version id with an optional download link.
 */
using System.Text.Json.Serialization;

namespace DefaultLibInstall
{
    public class DownloadLink
    {

        public int libraryVersionId { get; set; }
        public string? downloadLink { get; set; }

    }
}
