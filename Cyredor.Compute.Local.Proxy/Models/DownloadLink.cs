/*
 * Holds a library version ID alongside a download link string.
 */
#pragma warning disable CS8618

namespace Cyredor.Compute.Local.Proxy.Models;

public class DownloadLink
{
    public int libraryVersionId { get; set; }
    public string downloadLink { get; set; }
}
