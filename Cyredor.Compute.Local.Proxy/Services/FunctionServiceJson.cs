/*
 * Settable holder of three strings, of which only SocketLoc is non-nullable.
 */
namespace Cyredor.Compute.Local.Proxy.Services
{
    public class FunctionServiceJson
    {
        public string? SemaName { get; set; }
        public string SocketLoc { get; set; }
        public string? ServerTxtLoc { get; set; }
    }
}
