using System.Net.Http;
using System.Threading.Tasks;
using Cyredor.Compute.Local.Models;

namespace Cyredor.Compute.Local.Proxy.Services
{
    public interface IFunctionRequest
    {
        Task<Tuple<bool, string>> InvokeSingle(LocalLibraryVersion libraryVersion, FunctionServiceBody body);

        Task<Tuple<bool, string>> InvokeBatch(FunctionServiceBody body, string socketPath, int fanOut);

        Task<HttpResponseMessage> TryWarmup(LibraryVersion version, LocalLibraryVersion libraryVersion);
    }
}
