// Example of Dynamo's part, on the Dynamo stand-in (stubs/Dynamo): loads the package's extension
// through its definition file, opens a saved node as Dynamo does (ComputeDyn restores its calc from
// the file), gives its inputs values from code blocks and runs the graph: the first pass hands the
// inputs to the node through the data bridge, the node fetches the results and asks for a second
// pass, which calls 002's functions for the outputs.
//   DynamoExample compute "<calc name>" <Report? true|false> <input>=<v1>,<v2>... ...
//   DynamoExample expand <key>=<value> ...
//   DynamoExample pdf <folder> <file name> <html>
using System.Collections;
using System.Globalization;
using System.Xml;
using Cyredor.Compute.Connect;
using Cyredor.Compute.Dyn.Nodes;
using Dynamo.Extensions;
using Dynamo.Graph;
using Dynamo.Graph.Nodes;
using Dynamo.Graph.Nodes.CodeBlock;
using Dynamo.Graph.Workspaces;

var workspace = new HomeWorkspaceModel();
var packageExtension = ExtensionLoader.Load<IExtension>(Path.Combine(AppContext.BaseDirectory, "..", "extra", "Cyredor.Compute.Dyn_ExtensionDefinition.xml"));
packageExtension.Startup(new StartupParams());
packageExtension.Ready(new ReadyParams(workspace));

object Value(string text) =>
    double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : bool.TryParse(text, out var flag) ? flag : text;

// Adds the node with code blocks on its inputs, runs the graph and waits for the node's second pass.
async Task Run(NodeModel node, params (string Name, object Value)[] inputs)
{
    var done = new TaskCompletionSource();
    workspace.EvaluationCompleted += _ => { if (node.OutPorts.Count > 0 && workspace.GetValue(node, 0) != null || node.State == ElementState.Error) done.TrySetResult(); };
    foreach (var (name, value) in inputs)
    {
        var block = new ValueNode(name, value);
        workspace.AddAndRegisterNode(block);
        new ConnectorModel(block.OutPorts[0], node.InPorts.First(p => p.Connectors.Count == 0));
    }
    workspace.AddAndRegisterNode(node);
    workspace.Run();
    if (await Task.WhenAny(done.Task, Task.Delay(TimeSpan.FromSeconds(60))) != done.Task) Console.WriteLine("(no result)");
    if (node.State != ElementState.Active) Console.WriteLine($"{node.State}: {node.ToolTipText.Trim()}");
    for (int i = 0; i < node.OutPorts.Count; i++) Console.WriteLine($"{node.OutPorts[i].Name}: {Newtonsoft.Json.JsonConvert.SerializeObject(workspace.GetValue(node, i))}");
}

switch (args[0])
{
    case "compute":
        // the node as saved in a graph: its calc, as the placement dialog chose it
        var calc = (await Call.GetCalcsAsync(new Connection(), (await Call.GetLibrariesAsync(new Connection()))[0].LibraryVersions[0].LibraryVersionId, io: true)).Single(c => c.Name == args[1]);
        var element = new XmlDocument().CreateElement("Cyredor.Compute.Dyn.Nodes.ComputeDyn");
        new ComputeDyn { selectedCalc = calc }.Serialize(element, SaveContext.File);
        var node = new ComputeDyn();
        node.Deserialize(element, SaveContext.File);
        var values = args.Skip(3).Select(a => a.Split('=', 2)).ToDictionary(a => a[0], a => (object)new ArrayList(a[1].Split(',').Select(Value).ToList()));
        await Run(node, calc.Inputs.OrderBy(i => i.Index).Select(i => (i.Name, values.GetValueOrDefault(i.Name))).Append(("Report?", (object)bool.Parse(args[2]))).ToArray());
        break;
    case "expand":
        var pairs = args.Skip(1).Select(a => a.Split('=', 2)).ToList();
        await Run(new ExpandObject(), ("data", DesignScript.Builtin.Dictionary.ByKeysValues(pairs.Select(p => p[0]).ToList(), pairs.Select(p => Value(p[1])).ToList())));
        break;
    case "pdf":
        await Run(new Cyredor.Compute.Dyn.Nodes.PDF(), ("Directory", (object)args[1]), ("Filename", args[2]), ("HTML", args[3]), ("Author", "JD"), ("Overwrite?", true));
        break;
}
