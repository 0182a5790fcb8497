// Stand-in for the remote compute API's calc runner: calls the library's method with the
// request's inputs, once per row for a batch, and stores file outputs for download.
using System.Reflection;
using Cyredor.Compute.DotNetSdk;
using Cyredor.Compute.DotNetSdk.Attributes;
using Cyredor.Compute.DotNetSdk.FileIO;
using Cyredor.Compute.DotNetSdk.FileIO.Interfaces;
using Cyredor.Compute.DotNetSdk.FileIO.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cyredor.Compute.Stubs.ComputeApi;

public class Runner(string storageRoot, string storageAddress)
{
    /// <summary>Runs the calc and answers the result's JSON: a JSON array in input order for a batch.</summary>
    public string Run(MethodInfo method, JObject inputs, bool isBatch, bool withReport)
    {
        if (!isBatch) return JsonConvert.SerializeObject(RunOne(method, inputs, withReport));
        var rows = inputs.Properties().Select(p => p.Value is JArray a ? a.Count : 1).DefaultIfEmpty(0).Max();
        var results = Enumerable.Range(0, rows).Select(i => RunOne(method,
            new JObject(inputs.Properties().Select(p => new JProperty(p.Name, p.Value is JArray a ? a[i] : p.Value))), withReport));
        return JsonConvert.SerializeObject(results.ToList());
    }

    private object? RunOne(MethodInfo method, JObject inputs, bool withReport)
    {
        var args = method.GetParameters().Select(p =>
        {
            var name = p.GetCustomAttribute<InputAttribute>()?.Name ?? p.Name!;
            var token = inputs[name];
            if (token == null || token.Type == JTokenType.Null)
            {
                if (p.HasDefaultValue) return p.DefaultValue;
                throw new ArgumentException($"Input '{name}' is missing");
            }
            if (typeof(IBaseComputeFile).IsAssignableFrom(p.ParameterType))
            {
                var file = token.ToObject<FileParam>()!;
                return new ComputeFile(File.ReadAllBytes(Path.Combine(storageRoot, "Input", file.Folder, file.FileName)), file.FileName);
            }
            return token.ToObject(p.ParameterType);
        }).ToArray();

        object? result;
        try { result = method.Invoke(null, args); }
        catch (TargetInvocationException e) { throw e.InnerException!; }

        if (result is DrameZoResult drameZoResult)
        {
            foreach (var item in drameZoResult.DrameZoResultFileItems ?? new())
            {
                var folder = Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(Path.Combine(storageRoot, "Output", folder));
                using (var stream = item.FileData.GetStream())
                using (var target = File.Create(Path.Combine(storageRoot, "Output", folder, item.FileName)))
                    stream.CopyTo(target);
                item.FileLink = new Uri($"{storageAddress}Output/{folder}/{Uri.EscapeDataString(item.FileName)}");
                item.FileData = null!;
            }
            if (!withReport)
            {
                drameZoResult.DrameZoReport = null!;
                drameZoResult.DrameZoReport_HTML = null!;
            }
        }
        return result;
    }
}
