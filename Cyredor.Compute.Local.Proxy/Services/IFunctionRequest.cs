/*
 * Contract for posting invoke requests to a function process over its socket. The invoke methods
 * return a success flag with the response body, while the warm-up returns the raw response.
 */
using Cyredor.Compute.Local.Models;
using Cyredor.Compute.Local.Proxy.Services.Factories;
using Cyredor.Compute.Local.Proxy.Services.Wrappers;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Cyredor.Compute.Local.Proxy.Services
{
    public interface IFunctionRequest
    {
        public Task<Tuple<bool, string>> InvokeSingle(LocalLibraryVersion libraryVersion, FunctionServiceBody body);

        public Task<Tuple<bool, string>> InvokeBatch(FunctionServiceBody body, string socketPath, int fanOut);

        public Task<HttpResponseMessage> TryWarmup(LibraryVersion version, LocalLibraryVersion libraryVersion);

    }
}
