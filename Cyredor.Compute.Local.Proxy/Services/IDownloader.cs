/*
 * Starts a download process and exposes a wait handle for signalling.
 */
using System.Threading;

namespace Cyredor.Compute.Local.Proxy.Services
{
    public interface IDownloader
    {
        public EventWaitHandle EWH { get; } 
        public void StartDownloadProcess();
    }
}
