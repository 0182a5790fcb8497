// Stand-in for Grasshopper's kernel (not served): components, their parameters and parameter
// managers, the data access a solution iterates with, the task-capable component's two passes,
// documents, assembly info and priority, and the special value list. Only the members the
// Grasshopper plug-in (013) calls, and those its host example needs to give data and solve.
using System.Collections;
using System.Drawing;
using System.Reflection;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public enum GH_Exposure { primary = 2, secondary = 4, tertiary = 8, hidden = -1 }
    public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }
    public enum GH_ParamAccess { item, list, tree }
    public enum GH_ParameterSide { Input, Output }
    public enum GH_LoadingInstruction { Proceed, Abort }
    public enum GH_GetterResult { success, cancel, accept }

    public class GH_Attributes
    {
        public RectangleF Bounds { get; set; }
        public PointF Pivot { get; set; }
    }

    public class GH_InstanceDescription(string name, string nickname, string description, string category, string subCategory)
    {
        public string Name { get; set; } = name;
        public string NickName { get; set; } = nickname;
        public string Description { get; set; } = description;
        public string Category { get; set; } = category;
        public string SubCategory { get; set; } = subCategory;
    }

    /// <summary>A document object: a component or a parameter.</summary>
    public abstract class GH_DocumentObject
    {
        private readonly Dictionary<GH_RuntimeMessageLevel, List<string>> _messages = new();

        protected GH_DocumentObject(GH_InstanceDescription description)
        {
            Name = description.Name;
            NickName = description.NickName;
            Description = description.Description;
            Category = description.Category;
            SubCategory = description.SubCategory;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public GH_Attributes Attributes { get; set; } = new();
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;

        public void CreateAttributes() => Attributes = new GH_Attributes();

        /// <summary>Each message is kept once, however many iterations or passes add it.</summary>
        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            lock (_messages)
            {
                var list = _messages.TryGetValue(level, out var found) ? found : _messages[level] = new List<string>();
                if (!list.Contains(text)) list.Add(text);
            }
        }

        public void ClearRuntimeMessages()
        {
            lock (_messages) _messages.Clear();
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            lock (_messages) return _messages.TryGetValue(level, out var list) ? list.ToList() : new List<string>();
        }

        public virtual void AddedToDocument(GH_Document document) { }

        /// <summary>
        /// Marks the object's solution out of date; with recompute, it solves again (the rest of
        /// its document is not followed here).
        /// </summary>
        public void ExpireSolution(bool recompute)
        {
            // This stub solves only this component, at once and on the calling thread; with
            // recompute false nothing is recorded. Grasshopper instead marks the object and the
            // objects downstream of it as expired and, on recompute, asks the owning document for
            // a new solution.
            if (recompute && this is GH_Component component) component.ComputeData();
        }

        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetString("Name", Name);
            writer.SetString("NickName", NickName);
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            if (reader.ItemExists("Name")) Name = reader.GetString("Name");
            if (reader.ItemExists("NickName")) NickName = reader.GetString("NickName");
            return true;
        }
    }

    public interface IGH_Param
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        GH_Attributes Attributes { get; }
        IGH_Structure VolatileData { get; }
        int VolatileDataCount { get; }
        IList<IGH_Param> Sources { get; }
        void AddSource(IGH_Param source);
        void AddVolatileDataList(GH_Path path, IEnumerable list);
        void ClearData();
    }

    /// <summary>A parameter whose data can come from its sources.</summary>
    internal interface IGH_SourcedParam
    {
        void CollectData();
    }

    /// <summary>A parameter holding goo of type T.</summary>
    public abstract class GH_Param<T> : GH_DocumentObject, IGH_Param, IGH_SourcedParam where T : class, IGH_Goo
    {
        private readonly GH_Structure<T> _data = new();

        protected GH_Param(GH_InstanceDescription description) : base(description) { }

        public GH_ParamAccess Access { get; set; } = GH_ParamAccess.item;
        public bool Optional { get; set; }
        public virtual IGH_Structure VolatileData => _data;
        public int VolatileDataCount => _data.DataCount;
        public IList<IGH_Param> Sources { get; } = new List<IGH_Param>();

        public void AddSource(IGH_Param source) => Sources.Add(source);

        public void AddVolatileDataList(GH_Path path, IEnumerable list)
        {
            foreach (var item in list) _data.EnsurePath(path).Add(item as T ?? (T)Convert(item));
        }

        protected virtual IGH_Goo Convert(object value) => GH_ObjectWrapper.Wrap(value);

        public void ClearData() => _data.Clear();

        /// <summary>Collects the data of the parameter's sources, as a solution begins.</summary>
        public void CollectData()
        {
            // A parameter without sources keeps whatever AddVolatileDataList put in it, which is
            // how data is given directly here. Grasshopper clears volatile data for each new
            // solution and fills it again from sources or from persistent data.
            if (Sources.Count == 0) return;
            ClearData();
            foreach (var source in Sources)
                foreach (var path in source.VolatileData.Paths)
                    AddVolatileDataList(path, source.VolatileData.get_Branch(path));
        }
    }

    /// <summary>A parameter that can hold data set in it, as well as data from sources.</summary>
    public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        protected GH_PersistentParam(string name, string nickname, string description, string category, string subCategory)
            : base(new GH_InstanceDescription(name, nickname, description, category, subCategory)) { }

        protected abstract GH_GetterResult Prompt_Plural(ref List<T> values);
        protected abstract GH_GetterResult Prompt_Singular(ref T value);
    }

    public interface IGH_DataAccess
    {
        int Iteration { get; }
        bool GetData<T>(int index, ref T destination);
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_DataTree tree);
    }

    public interface IGH_VariableParameterComponent
    {
        bool CanInsertParameter(GH_ParameterSide side, int index);
        bool CanRemoveParameter(GH_ParameterSide side, int index);
        IGH_Param CreateParameter(GH_ParameterSide side, int index);
        bool DestroyParameter(GH_ParameterSide side, int index);
        void VariableParameterMaintenance();
    }

    /// <summary>A component's input and output parameters.</summary>
    public class GH_ComponentParamServer : IEnumerable<IGH_Param>
    {
        public List<IGH_Param> Input { get; } = new();
        public List<IGH_Param> Output { get; } = new();

        public bool RegisterInputParam(IGH_Param param) { Input.Add(param); return true; }
        public bool RegisterOutputParam(IGH_Param param) { Output.Add(param); return true; }
        public bool UnregisterParameter(IGH_Param param) => Input.Remove(param) | Output.Remove(param);
        public bool UnregisterOutputParameter(IGH_Param param) => Output.Remove(param);
        /// <summary>
        /// Empty in this stub. Grasshopper's version notifies the owning component that its
        /// parameter layout changed.
        /// </summary>
        public void OnParametersChanged() { }

        public IEnumerator<IGH_Param> GetEnumerator() => Input.Concat(Output).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class GH_Component : GH_DocumentObject
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(new GH_InstanceDescription(name, nickname, description, category, subCategory))
        {
            RegisterInputParams(new GH_InputParamManager(Params));
            RegisterOutputParams(new GH_OutputParamManager(Params));
        }

        public GH_ComponentParamServer Params { get; } = new();

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        protected virtual void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu) { }

        protected System.Windows.Forms.ToolStripMenuItem Menu_AppendItem(System.Windows.Forms.ToolStripDropDown menu, string text, EventHandler click, Image image)
        {
            var item = new System.Windows.Forms.ToolStripMenuItem(text, image, click);
            menu.Items.Add(item);
            return item;
        }

        protected virtual string HtmlHelp_Source() => Description;

        /// <summary>
        /// Solves the component as Grasshopper's solver does: collects the inputs' data, then runs
        /// SolveInstance once per iteration. Inputs with item access are iterated item by item (the
        /// last item repeats for shorter inputs), list access gets a whole branch per iteration.
        /// </summary>
        public void ComputeData()
        {
            foreach (var input in Params.Input.OfType<IGH_SourcedParam>()) input.CollectData();
            foreach (var output in Params.Output) output.ClearData();
            ClearRuntimeMessages();
            Solve();
        }

        internal virtual void Solve()
        {
            for (int i = 0; i < Iterations(); i++) SolveInstance(new GH_DataAccess(this, i));
        }

        /// <summary>
        /// Tree-access inputs count their branches here, so they can raise the iteration count. In
        /// Grasshopper a tree-access input is read whole in one call and does not drive iterations.
        /// </summary>
        internal int Iterations() => Params.Input.Select(p => p.Access == GH_ParamAccess.item ? p.VolatileDataCount : p.VolatileData.Paths.Count()).DefaultIfEmpty(1).Max() is var n && n > 0 ? n : 1;

        /// <summary>Saves the parameters, so that a variable component gets them back on reading.</summary>
        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetInt32("InputCount", Params.Input.Count);
            for (int i = 0; i < Params.Input.Count; i++)
            {
                var p = Params.Input[i];
                writer.SetString($"Input{i}", string.Join("\u001f", p.GetType().AssemblyQualifiedName, p.Name, p.NickName, p.Description, p.Access, p.Optional));
            }
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            if (this is not IGH_VariableParameterComponent || !reader.ItemExists("InputCount")) return true;
            Params.Input.Clear();
            for (int i = 0; i < reader.GetInt32("InputCount"); i++)
            {
                var parts = reader.GetString($"Input{i}").Split('\u001f');
                var param = (IGH_Param)Activator.CreateInstance(Type.GetType(parts[0], true)!)!;
                (param.Name, param.NickName, param.Description, param.Access, param.Optional) = (parts[1], parts[2], parts[3], Enum.Parse<GH_ParamAccess>(parts[4]), bool.Parse(parts[5]));
                Params.Input.Add(param);
            }
            return true;
        }

        public class GH_InputParamManager(GH_ComponentParamServer server)
        {
            public IGH_Param this[int index] => server.Input[index];

            public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
            {
                (param.Name, param.NickName, param.Description, param.Access) = (name, nickname, description, access);
                server.RegisterInputParam(param);
                return server.Input.Count - 1;
            }

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                AddParameter(new Parameters.Param_String(), name, nickname, description, access);

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                AddParameter(new Parameters.Param_Boolean(), name, nickname, description, access);
        }

        public class GH_OutputParamManager(GH_ComponentParamServer server)
        {
            public IGH_Param this[int index] => server.Output[index];

            public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
            {
                (param.Name, param.NickName, param.Description, param.Access) = (name, nickname, description, access);
                server.RegisterOutputParam(param);
                return server.Output.Count - 1;
            }

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                AddParameter(new Parameters.Param_Boolean(), name, nickname, description, access);
        }
    }

    /// <summary>One iteration's view of a component's inputs and outputs.</summary>
    internal class GH_DataAccess(GH_Component component, int iteration) : IGH_DataAccess
    {
        public int Iteration { get; } = iteration;

        public bool GetData<T>(int index, ref T destination)
        {
            var param = component.Params.Input[index];
            var items = param.VolatileData.AllData(false).ToList();
            if (items.Count == 0) return false;
            // Items are read from the data flattened across all branches, ignoring paths. For
            // example, with items a and b on {0} and c on {1}, iteration 2 gets c, and iteration 5
            // gets the last item, c. Grasshopper instead matches items within corresponding
            // branches.
            var goo = items[Math.Min(Iteration, items.Count - 1)];
            if (goo is T same) { destination = same; return true; }
            if (goo != null && goo.CastTo(out T value)) { destination = value; return true; }
            return false;
        }

        /// <summary>A value that the output's type can't take fails its conversion, as a runtime error.</summary>
        public bool SetData(int index, object data)
        {
            try
            {
                // Each iteration writes to its own branch {i}, so three iterations over one flat
                // input give branches {0}, {1} and {2}. Grasshopper puts those results in a single
                // branch, {0}.
                component.Params.Output[index].AddVolatileDataList(new GH_Path(Iteration), new[] { data });
                return true;
            }
            catch (InvalidCastException)
            {
                component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {data?.GetType().Name} to {component.Params.Output[index].Name}");
                return false;
            }
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            component.Params.Output[index].AddVolatileDataList(new GH_Path(Iteration), data);
            return true;
        }

        public bool SetDataTree(int index, IGH_DataTree tree)
        {
            foreach (var path in tree.Paths) component.Params.Output[index].AddVolatileDataList(path, tree.get_Branch(path));
            return true;
        }
    }

    /// <summary>
    /// A component whose work runs in tasks: the solver's pre-solve pass lets each iteration start
    /// its task, the solve pass collects the results in the same order.
    /// </summary>
    public abstract class GH_TaskCapableComponent<T> : GH_Component
    {
        protected GH_TaskCapableComponent(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        public bool InPreSolve { get; private set; }
        public List<Task<T>> TaskList { get; } = new();
        /// <summary>
        /// Never cancelled in this stub. Grasshopper supplies a token that is cancelled when the
        /// solution is aborted.
        /// </summary>
        public CancellationToken CancelToken { get; } = CancellationToken.None;

        /// <summary>The result of the task the current iteration started, in the solve pass; none in pre-solve.</summary>
        protected bool GetSolveResults(IGH_DataAccess DA, out T result)
        {
            var task = InPreSolve ? null : _tasksByIteration.GetValueOrDefault(DA.Iteration);
            if (task == null) { result = default; return false; }
            result = task.GetAwaiter().GetResult();
            return true;
        }

        private readonly Dictionary<int, Task<T>> _tasksByIteration = new();

        internal override void Solve()
        {
            TaskList.Clear();
            _tasksByIteration.Clear();
            InPreSolve = true;
            for (int i = 0; i < Iterations(); i++)
            {
                var firstTaskOfIteration = TaskList.Count;
                SolveInstance(new GH_DataAccess(this, i));
                if (TaskList.Count > firstTaskOfIteration) _tasksByIteration[i] = TaskList[firstTaskOfIteration];
            }
            InPreSolve = false;
            // only what the solve pass sets is the component's output
            foreach (var output in Params.Output) output.ClearData();
            for (int i = 0; i < Iterations(); i++) SolveInstance(new GH_DataAccess(this, i));
        }
    }

    public class GH_Document
    {
        public List<GH_DocumentObject> Objects { get; } = new();

        public bool AddObject(GH_DocumentObject obj, bool update, int index = int.MaxValue)
        {
            // The update flag and index are ignored, and the object is always appended. In
            // Grasshopper, index sets where the object goes in the document's object order.
            Objects.Add(obj);
            obj.AddedToDocument(this);
            return true;
        }

        public bool RemoveObject(GH_Attributes attributes, bool update) => Objects.RemoveAll(o => o.Attributes == attributes) > 0;
    }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => "";
        public virtual Bitmap Icon => null;
        public virtual string Description => "";
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
    }

    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }
}

namespace Grasshopper.Kernel.Parameters
{
    using Grasshopper.Kernel.Types;

    public class Param_GenericObject : GH_Param<IGH_Goo>
    {
        public Param_GenericObject() : base(new GH_InstanceDescription("Data", "D", "Generic data", "Params", "Primitive")) { }
        public override Guid ComponentGuid => new("8ec86459-bf01-4409-baee-174d0d2b13d0");
    }

    public class Param_Boolean : GH_Param<GH_Boolean>
    {
        public Param_Boolean() : base(new GH_InstanceDescription("Boolean", "Bool", "Boolean (true/false) values", "Params", "Primitive")) { }
        public override Guid ComponentGuid => new("cb95db89-6165-43b6-9c41-5702bc5bf137");
        protected override IGH_Goo Convert(object value) => value is bool b ? new GH_Boolean(b) : base.Convert(value);
    }

    public class Param_String : GH_Param<GH_String>
    {
        public Param_String() : base(new GH_InstanceDescription("Text", "Txt", "Text", "Params", "Primitive")) { }
        public override Guid ComponentGuid => new("3581f42a-9592-4549-bd6b-1c0fc39d067b");
        protected override IGH_Goo Convert(object value) => new GH_String(value?.ToString());
    }
}

namespace Grasshopper.Kernel.Special
{
    using Grasshopper.Kernel.Types;

    public enum GH_ValueListMode { DropDown, CheckList, Sequence, Cycle }

    public class GH_ValueListItem(string name, string expression)
    {
        public string Name { get; } = name;
        public string Expression { get; } = expression;
    }

    /// <summary>A list of named values; its output is the selected item's value.</summary>
    public class GH_ValueList : GH_Param<IGH_Goo>
    {
        public GH_ValueList() : base(new GH_InstanceDescription("Value List", "List", "Provides a list of preset values to choose from", "Params", "Input")) { }
        public override Guid ComponentGuid => new("00027467-0d24-4fa7-b178-8dc0ac5f42ec");
        public GH_ValueListMode ListMode { get; set; }
        public List<GH_ValueListItem> ListItems { get; } = new();

        /// <summary>The first item is selected; its expression, text in quotes, gives that text.</summary>
        public override IGH_Structure VolatileData
        {
            get
            {
                var data = new GH_Structure<IGH_Goo>();
                // Expressions are not evaluated, only stripped of surrounding quotes. An unquoted
                // expression such as 5 therefore also comes out as text, while Grasshopper
                // evaluates it to a number, and Grasshopper outputs the selected items rather than
                // always the first.
                if (ListItems.Count > 0) data.EnsurePath(new GH_Path(0)).Add(new GH_String(ListItems[0].Expression.Trim('"')));
                return data;
            }
        }
    }
}

namespace Grasshopper
{
    /// <summary>Grasshopper's running instance: its editor window and canvas (none without the UI).</summary>
    public static class Instances
    {
        public static GUI.GH_DocumentEditor DocumentEditor { get; set; }
        public static GUI.Canvas.GH_Canvas ActiveCanvas { get; set; }
    }
}

namespace Grasshopper.GUI
{
    public class GH_DocumentEditor : System.Windows.Forms.Form
    {
        public System.Windows.Forms.MenuStrip MainMenuStrip { get; } = new();
    }
}

namespace Grasshopper.GUI.Canvas
{
    public class GH_Canvas
    {
        public Grasshopper.Kernel.GH_Document Document { get; set; }
    }
}
