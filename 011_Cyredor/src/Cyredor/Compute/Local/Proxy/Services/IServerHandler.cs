using Cyredor.Compute.Local.Models;

namespace Cyredor.Compute.Local.Proxy.Services
{
    public interface IServerHandler
    {
        public RemoteServer GetServer(string serverUrl);
    }
}
