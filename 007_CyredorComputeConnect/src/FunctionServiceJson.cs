using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Cyredor.Compute.Connect;

/// <summary>
/// Layout of functionService.json, which sits beside the assembly in function-service mode.
/// </summary>
public class FunctionServiceJson
{
    [JsonPropertyName("semaName")]
    public string? SemaName { get; set; }
    [JsonPropertyName("socketLoc")]
    public string? SocketLoc { get; set; }
    [JsonPropertyName("serverTxtLoc")]
    public string? ServerTxtLoc { get; set; }

    public FunctionServiceJson() { }
}
