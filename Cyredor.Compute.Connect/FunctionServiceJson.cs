/*
 * Holds function-service settings read from JSON; FindRemoteFuncService uses ServerTxtLoc.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Cyredor.Compute.Connect;

public class FunctionServiceJson
{
    public string? SemaName { get; set; }
    public string? SocketLoc { get; set; }
    public string? ServerTxtLoc { get; set; }

    public FunctionServiceJson() { }
}
