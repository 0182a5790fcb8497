using Cyredor.Compute.Local.Models;

namespace Cyredor.Compute.Local.Proxy.Services
{
    public interface IProcessManager
    {
        public void StartProcess(LocalLibraryVersion localLibraryVersion);

        public bool CheckProcessRunning(int libraryVersionId, int serverId);

        public void KillAll();

        public void KillOne(int libraryVersionId, int serverId);
    }
}
