/*
 * Holds a settable flag recording whether old library versions were deleted.
 */
namespace Cyredor.Compute.Local.Proxy.Services
{
    public interface IComputeLocalConfig
    {
        bool HasDeletedOldLibraryVersions { get; set; }
    }
}
