using Cyredor.Compute.Local.Models;

namespace Cyredor.Compute.Local.Proxy.Services
{
    public interface IDownloadQueue
    {
        public void Add(int calcId, string serverUrl);

        public DownloadQueue Get();

        public void Remove();

        public int Count();

        public bool Contains(int calcId, string serverUrl);
    }
}
