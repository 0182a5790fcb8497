using System.Text.Json;
#pragma warning disable CS8618

namespace Cyredor.Compute.Local.Proxy.Data;

/// <summary>
/// The first HTTP body sent by the local front-end to the back-end, this is what gets forwarded to function processes through web sockets
/// </summary>
public class InvokeBody
{
    /// <summary>
    /// The name of the assembly to invoke
    /// </summary>
    public string AssemblyName { get; set; }
    /// <summary>
    /// Not relevent except in programming langauges that have Type system
    /// </summary>
    public string TypeName { get; set; }
    /// <summary>
    /// The function that has to be invoked
    /// </summary>
    public string MethodName { get; set; }
    /// <summary>
    /// Not relevent to NodeJS
    /// </summary>
    public bool IsStatic { get; set; }
    /// <summary>
    /// Not relevent to NodeJS
    /// </summary>
    public bool IsConstructor { get; set; }
    /// <summary>
    /// A list of inputs for the invoked method
    /// </summary>
    public List<Input> Inputs { get; set; }
    /// <summary>
    /// Flag for when to update input cache by running an additional script
    /// </summary>
    public bool IsBatch { get; set; }
    /// <summary>
    /// What type of JSON object is being serialized
    /// </summary>
    public string ResultType { get; set; }
    /// <summary>
    /// Flag for Load / Warmup API to load in a library version and be warmed up without invoking a calculation
    /// </summary>
    public bool IsWarmingSignal { get; set; }
}


/// <summary>
/// Each input sent by the HTTP body to local back-end
/// </summary>
public class Input
{
    /// <summary>
    /// Name of the property for input
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// Data of the property
    /// </summary>
    public object Value { get; set; }
    /// <summary>
    /// Type of the input
    /// </summary>
    public string Type { get; set; }
    /// <summary>
    /// Whether the calc runs without this input
    /// </summary>
    public bool IsOptional { get; set; }
    /// <summary>
    /// The value used when the input is not given
    /// </summary>
    public string DefaultValue { get; set; }
}

/// <summary>
/// One of the calc's inputs, as the function host is told of all of them
/// </summary>
public class InvokeFullInput
{
    public InvokeFullInput(Local.Models.Input input)
    {
        Name = input.Name;
        Type = input.Type;
        Index = input.Index;
        IsOptional = input.IsOptional;
        DefaultValue = input.DefaultValue;
    }

    public string Name { get; set; }
    public string Type { get; set; }
    public int Index { get; set; }
    public bool IsOptional { get; set; }
    public string DefaultValue { get; set; }
}


/// <summary>
/// The body for a command received by the back-end - it's serialized to JSON - which is used to warm-up a library version
/// </summary>
public class WarmupCommandBody {
    /// <summary>
    /// The ID of the Calc from the frond-end.
    /// </summary>
    public int CalcId { get; set; }
    /// <summary>
    /// The ID of the library version on the front-end.
    /// </summary>
    public int LibraryVersionId { get; set; }
}
