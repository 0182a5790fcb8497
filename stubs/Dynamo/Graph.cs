// Stand-in for Dynamo's graph model (DynamoCore, CoreNodeModels; not served): node models and
// their ports and connectors, the home workspace that runs them (in node order, each node's AST
// evaluated with its inputs bound to the upstream outputs), the node attributes, extensions and
// the commands that node models send.
using System.Collections.ObjectModel;
using System.Reflection;
using System.Xml;
using Dynamo.Graph.Workspaces;
using ProtoCore.AST.AssociativeAST;

namespace Dynamo.Graph
{
    public enum SaveContext
    {
        File,
        Copy,
        Undo,
    }
}

namespace Dynamo.Graph.Nodes
{
    public enum PortType
    {
        Input,
        Output,
    }

    public enum ElementState
    {
        Active,
        Warning,
        Error,
    }

    public class PortData(string name, string toolTip)
    {
        public string Name { get; } = name;
        public string ToolTipString { get; } = toolTip;
    }

    public class PortModel(PortType portType, NodeModel owner, PortData data)
    {
        public PortType PortType { get; } = portType;
        public NodeModel Owner { get; } = owner;
        public string Name => data.Name;
        public string ToolTip => data.ToolTipString;
        public List<ConnectorModel> Connectors { get; } = new();
        public int Index => (PortType == PortType.Input ? Owner.InPorts : Owner.OutPorts).IndexOf(this);
    }

    public class ConnectorModel
    {
        public ConnectorModel(PortModel start, PortModel end)
        {
            Start = start;
            End = end;
            start.Connectors.Add(this);
            end.Connectors.Add(this);
        }

        public PortModel Start { get; }
        public PortModel End { get; }
    }

    [AttributeUsage(AttributeTargets.Class)] public class NodeNameAttribute(string name) : Attribute { public string Name { get; } = name; }
    [AttributeUsage(AttributeTargets.Class)] public class NodeDescriptionAttribute(string description) : Attribute { public string Description { get; } = description; }
    [AttributeUsage(AttributeTargets.Class)] public class NodeCategoryAttribute(string category) : Attribute { public string Category { get; } = category; }
    [AttributeUsage(AttributeTargets.Class)] public class IsDesignScriptCompatibleAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class InPortNamesAttribute(params string[] names) : Attribute { public string[] PortNames { get; } = names; }
    [AttributeUsage(AttributeTargets.Class)] public class InPortTypesAttribute(params string[] types) : Attribute { public string[] PortTypes { get; } = types; }
    [AttributeUsage(AttributeTargets.Class)] public class InPortDescriptionsAttribute(params string[] descriptions) : Attribute { public string[] PortDescriptions { get; } = descriptions; }
    [AttributeUsage(AttributeTargets.Class)] public class OutPortNamesAttribute(params string[] names) : Attribute { public string[] PortNames { get; } = names; }
    [AttributeUsage(AttributeTargets.Class)] public class OutPortTypesAttribute(params string[] types) : Attribute { public string[] PortTypes { get; } = types; }
    [AttributeUsage(AttributeTargets.Class)] public class OutPortDescriptionsAttribute(params string[] descriptions) : Attribute { public string[] PortDescriptions { get; } = descriptions; }

    public abstract class NodeModel : IDisposable
    {
        protected NodeModel()
        {
            Name = GetType().GetCustomAttribute<NodeNameAttribute>()?.Name ?? GetType().Name;
            Description = GetType().GetCustomAttribute<NodeDescriptionAttribute>()?.Description ?? "";
        }

        protected NodeModel(IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts) : this()
        {
            foreach (var port in inPorts) InPorts.Add(port);
            foreach (var port in outPorts) OutPorts.Add(port);
        }

        public Guid GUID { get; private set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Description { get; set; }
        public string ToolTipText { get; set; } = "";
        public ElementState State { get; private set; } = ElementState.Active;
        public double Width { get; set; } = 100;
        public double Height { get; set; } = 30;
        public ObservableCollection<PortModel> InPorts { get; } = new();
        public ObservableCollection<PortModel> OutPorts { get; } = new();
        internal HomeWorkspaceModel Workspace { get; set; }

        public string AstIdentifierBase => "var_" + GUID.ToString("N");

        public IdentifierNode GetAstIdentifierForOutputIndex(int outputIndex) => AstFactory.BuildIdentifier($"{AstIdentifierBase}_out{outputIndex}");

        /// <summary>Makes the ports that the node's port attributes name, where it has none yet.</summary>
        public void RegisterAllPorts()
        {
            void Add(ObservableCollection<PortModel> ports, PortType type, string[] names, string[] descriptions)
            {
                if (ports.Count > 0 || names == null) return;
                for (int i = 0; i < names.Length; i++) ports.Add(new PortModel(type, this, new PortData(names[i], descriptions?.ElementAtOrDefault(i) ?? "")));
            }
            Add(InPorts, PortType.Input, GetType().GetCustomAttribute<InPortNamesAttribute>()?.PortNames, GetType().GetCustomAttribute<InPortDescriptionsAttribute>()?.PortDescriptions);
            Add(OutPorts, PortType.Output, GetType().GetCustomAttribute<OutPortNamesAttribute>()?.PortNames, GetType().GetCustomAttribute<OutPortDescriptionsAttribute>()?.PortDescriptions);
        }

        public abstract IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes);

        public void ClearErrorsAndWarnings()
        {
            State = ElementState.Active;
            ToolTipText = "";
        }

        /// <summary>
        /// isPersistent is ignored in this stub; in Dynamo, a persistent warning is kept when the
        /// node runs again instead of being cleared.
        /// </summary>
        public void Warning(string message, bool isPersistent = false)
        {
            if (State != ElementState.Error) State = ElementState.Warning;
            ToolTipText = message;
        }

        public void Error(string message)
        {
            State = ElementState.Error;
            ToolTipText = message;
        }

        /// <summary>
        /// This stub writes to standard error, where Dynamo sends the message to its own log.
        /// </summary>
        public void Log(string message) => Console.Error.WriteLine(message);

        /// <summary>Tells the workspace the node changed: it runs again unless it runs manually.</summary>
        protected void OnNodeModified(bool forceExecute = false) => Workspace?.NodeModified(this);

        /// <summary>
        /// This stub runs the action at once on the calling thread, where Dynamo hands it to its UI
        /// thread.
        /// </summary>
        protected void DispatchOnUIThread(Action action) => action();

        /// <summary>Saves the node into the file's element (Dynamo's XML format).</summary>
        public void Serialize(XmlElement element, SaveContext context)
        {
            // This stub writes only the guid and nickname, while Dynamo's node elements also carry
            // the node type and its position. Deserialize likewise restores only the guid, not the
            // name.
            element.SetAttribute("guid", GUID.ToString());
            element.SetAttribute("nickname", Name);
            SerializeCore(element, context);
        }

        /// <summary>Restores the node from the file's element (Dynamo's XML format).</summary>
        public void Deserialize(XmlElement element, SaveContext context)
        {
            if (Guid.TryParse(element.GetAttribute("guid"), out var guid)) GUID = guid;
            DeserializeCore(element, context);
        }

        protected virtual void SerializeCore(XmlElement element, SaveContext context) { }

        protected virtual void DeserializeCore(XmlElement element, SaveContext context) { }

        protected virtual void OnBuilt() { }

        internal void Built() => OnBuilt();

        public virtual void Dispose() { }
    }
}

namespace Dynamo.Utilities
{
    using System.Collections.ObjectModel;

    public static class CollectionExtensions
    {
        public static void RemoveAll<T>(this ObservableCollection<T> collection, Func<T, bool> predicate)
        {
            foreach (var item in collection.Where(predicate).ToList()) collection.Remove(item);
        }
    }
}

namespace Dynamo.Models
{
    public enum RunType
    {
        Manual,
        Automatic,
        Periodic,
        Explicit,
    }

    public class DynamoModel
    {
        public abstract class RecordableCommand { }

        /// <summary>
        /// Both commands here drop every argument they are given, unlike Dynamo's commands, which
        /// keep the node, position or port so the command can be carried out and recorded.
        /// </summary>
        public class CreateNodeCommand(Dynamo.Graph.Nodes.NodeModel node, double x, double y, bool defaultPosition, bool transformCoordinates) : RecordableCommand { }

        public class MakeConnectionCommand(string nodeId, int portIndex, Dynamo.Graph.Nodes.PortType portType, MakeConnectionCommand.Mode mode) : RecordableCommand
        {
            public enum Mode { Begin, End }
        }
    }
}

namespace Dynamo.Graph.Workspaces
{
    using Dynamo.Graph.Nodes;
    using Dynamo.Models;

    public interface IWorkspaceModel { }

    public class RunSettings
    {
        public RunType RunType { get; set; } = RunType.Automatic;
    }

    /// <summary>
    /// The graph Dynamo runs: nodes in the order they were added. A run builds each node's AST,
    /// with its input ports bound to the connected outputs (a null node where unconnected), and
    /// evaluates it; the outputs' values are kept by identifier. A node that reports itself
    /// modified is run again, with the nodes downstream of it, once the current run is over.
    /// </summary>
    public class HomeWorkspaceModel : IWorkspaceModel
    {
        private readonly object _runLock = new();
        private readonly List<NodeModel> _modified = new();
        private bool _running;
        public RunSettings RunSettings { get; } = new();
        public List<NodeModel> Nodes { get; } = new();
        public Dictionary<string, object> Values { get; } = new();
        public event Action<HomeWorkspaceModel> EvaluationCompleted;

        public void AddAndRegisterNode(NodeModel node)
        {
            Nodes.Add(node);
            node.Workspace = this;
            node.Built();
        }

        public void Run() => Run(Nodes.ToList());

        private void Run(List<NodeModel> nodes)
        {
            lock (_runLock)
            {
                _running = true;
                try
                {
                    do
                    {
                        foreach (var node in Nodes.Where(nodes.Contains))
                        {
                            var inputs = node.InPorts.Select(p => p.Connectors.Count == 0 ? (AssociativeNode)AstFactory.BuildNullNode()
                                : p.Connectors[0].Start.Owner.GetAstIdentifierForOutputIndex(p.Connectors[0].Start.Index)).ToList();
                            foreach (var ast in node.BuildOutputAst(inputs)) ast.Evaluate(Values);
                        }
                        nodes = Downstream(_modified.ToList());
                        _modified.Clear();
                    }
                    while (nodes.Count > 0);
                }
                finally { _running = false; }
            }
            EvaluationCompleted?.Invoke(this);
        }

        private List<NodeModel> Downstream(List<NodeModel> nodes)
        {
            for (int i = 0; i < nodes.Count; i++)
                foreach (var next in nodes[i].OutPorts.SelectMany(p => p.Connectors).Select(c => c.End.Owner))
                    if (!nodes.Contains(next)) nodes.Add(next);
            return nodes;
        }

        /// <summary>The value of a node's output port after a run.</summary>
        public object GetValue(NodeModel node, int outputIndex) => Values.TryGetValue(node.GetAstIdentifierForOutputIndex(outputIndex).Value, out var v) ? v : null;

        internal void NodeModified(NodeModel node)
        {
            if (RunSettings.RunType == RunType.Manual) return;
            lock (_runLock)
            {
                _modified.Add(node);
                if (_running) return;
            }
            Run(new List<NodeModel>());
        }
    }
}

namespace Dynamo.Extensions
{
    using Dynamo.Graph.Workspaces;

    public class StartupParams { }

    public class ReadyParams(IWorkspaceModel currentWorkspace)
    {
        public IWorkspaceModel CurrentWorkspaceModel { get; } = currentWorkspace;
        public event Action<IWorkspaceModel> CurrentWorkspaceChanged;
        public void ChangeWorkspace(IWorkspaceModel workspace) => CurrentWorkspaceChanged?.Invoke(workspace);
    }

    public interface IExtension
    {
        string UniqueId { get; }
        string Name { get; }
        void Startup(StartupParams sp);
        void Ready(ReadyParams rp);
        void Shutdown();
    }

    /// <summary>Loads an extension as Dynamo does: from its definition file (AssemblyPath, TypeName).</summary>
    public static class ExtensionLoader
    {
        public static T Load<T>(string definitionPath)
        {
            var definition = new System.Xml.XmlDocument();
            definition.Load(definitionPath);
            var assemblyPath = definition.DocumentElement!["AssemblyPath"]!.InnerText.Replace('\\', System.IO.Path.DirectorySeparatorChar);
            var assembly = Assembly.LoadFrom(System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(definitionPath))!, assemblyPath)));
            return (T)Activator.CreateInstance(assembly.GetType(definition.DocumentElement["TypeName"]!.InnerText, true)!)!;
        }
    }
}

namespace CoreNodeModels
{
    using Dynamo.Graph.Nodes;

    public enum SelectionState
    {
        Restore,
        Done,
    }

    public class DynamoDropDownItem(string name, object item)
    {
        public string Name { get; } = name;
        public object Item { get; } = item;
    }

    /// <summary>A drop-down node: its items, the selected index and one output.</summary>
    public abstract class DSDropDownBase : NodeModel
    {
        protected DSDropDownBase(string outputName)
        {
            OutPorts.Add(new PortModel(PortType.Output, this, new PortData(outputName, "")));
        }

        protected DSDropDownBase(string outputName, IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts) : base(inPorts, outPorts) { }

        public ObservableCollection<DynamoDropDownItem> Items { get; } = new();
        public int SelectedIndex { get; set; } = -1;

        /// <summary>Fills the items, as the drop-down does when it is shown.</summary>
        public void PopulateItems() => PopulateItemsCore(SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex].Name : "");

        protected abstract SelectionState PopulateItemsCore(string currentSelection);
    }
}

namespace Dynamo.Graph.Nodes.CodeBlock
{
    /// <summary>Stands in for a code block that holds one value (a number, text, list or dictionary).</summary>
    public class ValueNode : NodeModel
    {
        private readonly object _value;

        public ValueNode(string name, object value)
        {
            Name = name;
            _value = value;
            OutPorts.Add(new PortModel(PortType.Output, this, new PortData(name, "")));
        }

        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes) =>
            new[] { AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), new FunctionCallNode(new Func<object>(() => _value), new())) };
    }
}
