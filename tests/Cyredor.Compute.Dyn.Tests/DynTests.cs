/*
 * Runs the Dyn nodes inside a Dynamo home workspace and checks what their output ports carry. The
 * module initializer loads the extension from its definition XML in the extra folder and readies
 * it with one shared ReadyParams. Each test's constructor swaps a fresh workspace into that
 * ReadyParams, and the static Workspace field is what the helpers wire and evaluate. Open builds a
 * ComputeDyn from calc data fetched after StandIn.Start and round-trips it through XML. Run feeds
 * the node ValueNode inputs, runs the graph and waits for a result, an error or a timeout.
 * Parallel runs are off because all tests share Workspace.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Xml;
using Cyredor.Compute.Connect;
using Cyredor.Compute.Dyn.Nodes;
using Cyredor.Compute.DynFunctions;
using Cyredor.Compute.Tests;
using Dynamo.Extensions;
using Dynamo.Graph;
using Dynamo.Graph.Nodes;
using Dynamo.Graph.Nodes.CodeBlock;
using Dynamo.Graph.Workspaces;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cyredor.Compute.Dyn.Tests;

/// <summary>The nodes in a graph run by the Dynamo stand-in, as the example joins them.</summary>
public class DynTests
{
    private static readonly string DataHome = StandIn.UseDataHome("dyn");
    /// <summary>
    /// Created once, so the extension readied in Init and every test see the same object; only its
    /// workspace changes.
    /// </summary>
    private static readonly ReadyParams Ready = new(new HomeWorkspaceModel());
    private static HomeWorkspaceModel Workspace;

    [ModuleInitializer]
    public static void Init()
    {
        Directory.CreateDirectory(DataHome);
        var extension = ExtensionLoader.Load<IExtension>(Path.Combine(AppContext.BaseDirectory, "..", "extra", "Cyredor.Compute.Dyn_ExtensionDefinition.xml"));
        extension.Ready(Ready);
    }

    public DynTests()
    {
        // each test on a graph of its own
        Workspace = new HomeWorkspaceModel();
        // Swapped into the shared ReadyParams, so the extension, readied once in Init, works on
        // this test's graph.
        Ready.ChangeWorkspace(Workspace);
    }

    private static ArrayList List(params object[] items) => new(items);

    /// <summary>A saved ComputeDyn for the named calc, opened as Dynamo opens a graph.</summary>
    private static async Task<ComputeDyn> Open(string calcName)
    {
        StandIn.Start();
        var connection = new Connection();
        // Uses the first library and its first version and asks for calcs with io set to true; the
        // calc is then matched by name and must be unique.
        var calcs = await Call.GetCalcsAsync(connection, (await Call.GetLibrariesAsync(connection))[0].LibraryVersions[0].LibraryVersionId, io: true);
        var element = new XmlDocument().CreateElement("ComputeDyn");
        // The node is serialized and then deserialized into a new node, so the returned node's
        // ports come from the saved calc.
        new ComputeDyn { selectedCalc = calcs.Single(c => c.Name == calcName) }.Serialize(element, SaveContext.File);
        var node = new ComputeDyn();
        node.Deserialize(element, SaveContext.File);
        return node;
    }

    /// <summary>Connects code blocks to the node's inputs in order, runs, and waits for its second pass.</summary>
    private static Task<Dictionary<string, object>> Run(NodeModel node, params object[] inputs) => Run(node, TimeSpan.FromSeconds(20), inputs);

    private static async Task<Dictionary<string, object>> Run(NodeModel node, TimeSpan wait, params object[] inputs)
    {
        var done = new TaskCompletionSource();
        // Because && binds tighter than ||, completion needs either a non-null value on output
        // port 0 or the node in the Error state; earlier evaluations leave the task pending.
        Action<HomeWorkspaceModel> completed = _ => { if (node.OutPorts.Count > 0 && Workspace.GetValue(node, 0) != null || node.State == ElementState.Error) done.TrySetResult(); };
        Workspace.EvaluationCompleted += completed;
        for (int i = 0; i < inputs.Length; i++)
        {
            // Each input becomes a ValueNode named in0, in1 and so on, wired to the input port
            // with the same index; more inputs than ports would throw on InPorts[i].
            var block = new ValueNode("in" + i, inputs[i]);
            Workspace.AddAndRegisterNode(block);
            new ConnectorModel(block.OutPorts[0], node.InPorts[i]);
        }
        Workspace.AddAndRegisterNode(node);
        Workspace.Run();
        // Waits at most the given time, and a timeout is not reported, so tests that expect no
        // output pass TimeSpan.Zero or a short wait and then check the ports.
        await Task.WhenAny(done.Task, Task.Delay(wait));
        Workspace.EvaluationCompleted -= completed;
        // Reads every output port by index into a dictionary keyed by port name; a node with no
        // output ports gives an empty dictionary.
        return node.OutPorts.Select((p, i) => (p.Name, Workspace.GetValue(node, i))).ToDictionary(x => x.Name, x => x.Item2);
    }

    [Fact]
    public async Task AnOpenedComputeNodeHasItsCalcsInputs()
    {
        var node = await Open("Simply supported beam");
        Assert.Equal("Simply supported beam", node.Name);
        Assert.Equal(new[] { "w", "L", "label", "Report?" }, node.InPorts.Select(p => p.Name));
    }

    [Fact]
    public async Task ComputeRunsEachItemAndRestoresTheInputsNesting()
    {
        var flat = await Run(await Open("Simply supported beam"), List(1.0, 2.0), List(4.0, 4.0), List("a", "b"), false);
        // Each item is computed alone as w L² / 8: 1×4²/8 = 2 and 2×4²/8 = 4.
        Assert.Equal(new List<object> { 2.0, 4.0 }, flat["M"]);
        Assert.Equal(new List<object> { "a", "b" }, flat["label"]);
        // With Report? false there is no Report port, so only the calc's outputs appear.
        Assert.False(flat.ContainsKey("Report"));

        var nested = await Run(await Open("Simply supported beam"), List(List(1.0), List(2.0, 3.0)), List(List(8.0), List(8.0, 8.0)), List(List("a"), List("b", "c")), true);
        // The nested items give 1×8²/8 = 8, 2×8²/8 = 16 and 3×8²/8 = 24, grouped the same way as
        // the inputs.
        Assert.Equal(new List<object> { new List<object> { 8.0 }, new List<object> { 16.0, 24.0 } }, nested["M"]);
        Assert.Equal(2, ((List<object>)((List<object>)nested["Report"])[1]).Count);
    }

    [Fact]
    public async Task CalcErrorsAreReportedAndEmptyInputsNotRun()
    {
        var failing = await Open("Utilisation check");
        // The 0.0 input fails the calc's capacity check, and the calc's message ends up in the
        // tool tip.
        await Run(failing, 1.0, 0.0, false);
        Assert.Equal(ElementState.Error, failing.State);
        Assert.Contains("The capacity must be greater than zero", failing.ToolTipText);

        var empty = await Open("Simply supported beam");
        // an empty input stops the node before it sends anything
        await Run(empty, TimeSpan.Zero, 1.0, 2.0, "", false);
        Assert.Empty(empty.OutPorts);

        // inputs of differing structure keep their warning and send nothing
        var mismatched = await Open("Simply supported beam");
        // L has one item while w and label have two, so the input structures differ.
        await Run(mismatched, TimeSpan.FromSeconds(1), List(1.0, 2.0), List(4.0), List("a", "b"), false);
        Assert.Equal("All inputs must have the same data structure!", mismatched.ToolTipText);
        Assert.Empty(mismatched.OutPorts);
    }

    [Fact]
    public async Task ExpandObjectGivesADictionarysFields()
    {
        var node = new ExpandObject();
        var outputs = await Run(node, DesignScript.Builtin.Dictionary.ByKeysValues(new[] { "a", "b" }, new object[] { 1.0, "x" }));
        Assert.Equal(new Dictionary<string, object> { ["a"] = 1.0, ["b"] = "x" }, outputs);
        // The node renames itself after its input node, here in0, with an (EO) suffix.
        Assert.Equal("in0 (EO)", node.Name);
        var notADictionary = new ExpandObject();
        await Run(notADictionary, 5.0);
        Assert.Equal("Input is not a dictionary", notADictionary.ToolTipText);
    }

    [Fact]
    public async Task PdfNodeWritesThePdf()
    {
        StandIn.Start();
        var node = new Cyredor.Compute.Dyn.Nodes.PDF();
        var outputs = await Run(node, DataHome, "dyn.pdf", "<p>report</p>", "JD", true);
        Assert.Equal(true, outputs["Printed?"]);
        Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(DataHome, "dyn.pdf")));
    }

    [Fact]
    public void DropDownGivesTheSelectedItemsIndex()
    {
        var node = new DropDownNode(new List<string> { "Steel", "Timber" });
        // No item is chosen before PopulateItems; after it, the first item is selected and
        // evaluates to its index as a long.
        Assert.Equal(-1, node.SelectedIndex);
        node.PopulateItems();
        Assert.Equal(new[] { "Steel", "Timber" }, node.Items.Select(i => i.Name));
        Workspace.AddAndRegisterNode(node);
        Workspace.Run();
        Assert.Equal(0L, Workspace.GetValue(node, 0));
    }

    [Fact]
    public void ComputeOutputReadsStoredResultsByIndex()
    {
        // ComputeOutput picks a stored value by position in insertion order, so index 1 is V =
        // 2.0; index -1 returns the whole dictionary.
        ComputeTempData.AddObjects("g", new Dictionary<string, object> { ["M"] = 1.0, ["V"] = 2.0 });
        Assert.Equal(2.0, Functions.ComputeOutput("g", 1));
        Assert.IsType<Dictionary<string, object>>(Functions.ComputeOutput("g", -1));
        // Index 2 is past the two stored values, and an unknown key fails too; both throw.
        Assert.ThrowsAny<Exception>(() => Functions.ComputeOutput("g", 2));
        Assert.ThrowsAny<Exception>(() => Functions.ComputeOutput("unknown", 0));
        ComputeTempData.AddObjects("d", DesignScript.Builtin.Dictionary.ByKeysValues(new[] { "k" }, new object[] { "v" }));
        // A DesignScript dictionary is read by key through ComputeOutputExpando.
        Assert.Equal("v", Functions.ComputeOutputExpando("d", "k"));
    }
}
