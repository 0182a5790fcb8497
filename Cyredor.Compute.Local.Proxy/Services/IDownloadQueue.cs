/*
 * Contract for a persisted queue of download requests keyed by calc id and server URL, where Get
 * peeks at and Remove dequeues the oldest entry.
 */
using Cyredor.Compute.Local.Models;
using Cyredor.Compute.Local.Proxy.Data;
using Microsoft.Extensions.Logging;

namespace Cyredor.Compute.Local.Proxy.Services
{
    public interface IDownloadQueue
    {
        public void Add(int calcId, string serverUrl);

        public Local.Models.DownloadQueue Get();

        public int Count();

        public void Remove();

        public bool Contains(int calcId, string serverUrl);
    }
}
