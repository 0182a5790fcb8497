using System.Threading.Tasks;

namespace Cyredor.Compute.Local.Proxy.Services
{
    public interface ILocalDiskStorage
    {
        Task DeleteUnUsedLibraryUsageAsync();

        Task DeleteOldLibraryVersionsAsync();
    }
}
