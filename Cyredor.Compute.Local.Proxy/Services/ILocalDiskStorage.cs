/*
 * Contract for two asynchronous cleanup passes over stored library versions and usage records.
 */
using Cyredor.Compute.Local.Models;
using Cyredor.Compute.Local.Proxy.Data;

namespace Cyredor.Compute.Local.Proxy.Services
{
    public interface ILocalDiskStorage
    {
        Task DeleteOldLibraryVersionsAsync();
        Task DeleteUnUsedLibraryUsageAsync();
    }
}
