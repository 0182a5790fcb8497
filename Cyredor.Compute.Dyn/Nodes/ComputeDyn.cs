/*
 * Defines a Dynamo node that lets the user pick a calculation, builds one input port per
 * calculation input plus a report flag, and runs the calculation through
 * Call.ExecuteCalculationAsync with the values wired into it. Evaluation takes two passes:
 * BuildOutputAst first emits a DataBridge call that hands the input values to DataBridgeCallback,
 * which flattens them, checks that every input shares one nesting shape, sends them (in batches
 * for large full-report runs) and stores the parsed responses. Expire then turns the responses
 * into named layers and output ports, rebuilds each layer's nesting, stores it under a fresh GUID
 * in ComputeTempData and forces a rerun. That second BuildOutputAst sees _hasData and emits one
 * Functions.ComputeOutput call per output. The chosen calculation is saved into the graph as
 * compressed JSON and rebuilt into ports on load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Windows;
using Cyredor.Compute.Connect;
using Cyredor.Compute.DesktopUtils;
using Cyredor.Compute.DesktopUtils.Services;
using Cyredor.Compute.DotNetSdk;
using Cyredor.Compute.DynFunctions;
using Cyredor.Compute.Models;
using Dynamo.Graph;
using Dynamo.Graph.Nodes;
using Dynamo.Models;
using Dynamo.ViewModels;
using Newtonsoft.Json;
using ProtoCore.AST.AssociativeAST;
using VMDataBridge;
using Call = Cyredor.Compute.Connect.Call;
using Sentry;

namespace Cyredor.Compute.Dyn.Nodes
{
    [NodeName("ComputeDyn")]
    [NodeDescription("Run calculations in the cloud")]
    [NodeCategory("Cyredor")]
    [IsDesignScriptCompatible]
    public class ComputeDyn : NodeModel
    {
        /// <summary>
        /// Ports arrive from the deserialized data, so unlike the parameterless constructor this
        /// one does not call RegisterAllPorts.
        /// </summary>
        [JsonConstructor]
        ComputeDyn(IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts)
            : base(inPorts, outPorts)
        {
        }

        /// <summary>
        /// Starts with no calculation-specific ports; SetInputs adds them once a calculation is
        /// chosen or restored.
        /// </summary>
        public ComputeDyn()
        {
            RegisterAllPorts();
        }

        /// <summary>
        /// Event handler that opens the calculation picker when the node is placed; SelectMethod
        /// does nothing if a calculation is already set.
        /// </summary>
        public void AddedToDocument(object sender, EventArgs e)
        {
            SelectMethod();
        }

        /// <summary>
        /// Shows the picker only while selectedCalc is null, so a node that already has a
        /// calculation keeps it. On OK it stores the pick, builds the input ports and then the
        /// option drop-downs, in that order because SetOptions wires to port indexes that SetInputs
        /// creates. On cancel it runs the view model's delete command. Any exception is shown in a
        /// message box.
        /// </summary>
        public async void SelectMethod()
        {
            // Bring up method selector window
            try
            {
                if (selectedCalc == null)
                {
                    var methodSelector = new MethodSelectorMain("Dynamo", Assembly.GetExecutingAssembly().GetName().Version, new DrameZoLibraryService(), string.Empty);
                    // This keeps it on top of Dynamo in Windows
                    methodSelector.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    methodSelector.Owner = (Window)Globals.DynamoWindow;
                    var result = methodSelector.ShowDialog();
                    // ShowDialog returns a nullable bool, so a dialog that returns false or null
                    // both fall to the delete branch.
                    if (result == true)
                    {
                        selectedCalc = methodSelector.SelectedCalc;
                        SetInputs();
                        SetOptions();
                    }
                    else
                    {
                        dvm.DeleteCommand.Execute(null);
                    }
                }
            }

            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Names the node after the calculation and appends one input port per calculation input,
        /// ordered by Index so port i matches the i-th value read by GetFlattenedData and
        /// GetTopology. Units, when present, go in brackets after the description; for example, an
        /// input with units "m" gets the tooltip "description (m)". The Report? port is added after
        /// the loop, at index Inputs.Count.
        /// </summary>
        private void SetInputs()
        {
            if (selectedCalc == null)
            {
                return;
            }

            Name = selectedCalc.Name;
            Description = selectedCalc.Description;

            // Add inputs
            foreach (var input in selectedCalc.Inputs.OrderBy(x => x.Index))
            {
                if (string.IsNullOrEmpty(input.Units))
                {
                    InPorts.Add(new PortModel(PortType.Input, this, new PortData(input.Name, input.Description)));
                }
                else
                {
                    InPorts.Add(new PortModel(PortType.Input, this, new PortData(input.Name, input.Description + " (" + input.Units + ")")));
                }
            }
            InPorts.Add(new PortModel(PortType.Input, this, new PortData("Report?", "Whether to generate reports or just return results? Report generation incurs a signficant overhead and should not be done for more than one calculation at a time.")));

            RegisterAllPorts();
        }

        /// <summary>
        /// Creates a drop-down node for each input that lists allowed Values and wires the
        /// drop-down's first output to the matching input port. The counter i advances for every
        /// input, not only those with values, so it stays equal to the port index. For example, the
        /// third input (i = 2) gets its drop-down at Y + 2 × (height + 5), placed to the left of
        /// this node by the drop-down's width plus this node's Width.
        /// </summary>
        private void SetOptions()
        {
            int i = 0;
            // Add drop down nodes for each option
            foreach (var input in selectedCalc.Inputs.OrderBy(x => x.Index))
            {
                if (input.Values != null && input.Values.Any())
                {
                    var node = new DropDownNode(input.Values);
                    node.Name = input.Name;
                    var y = nodeViewModel.Y + i * (node.Height + 5);
                    var x = nodeViewModel.X - node.Width - Width;
                    dvm.ExecuteCommand(new DynamoModel.CreateNodeCommand(node, x, y, false, false));
                    // A connection takes two commands: Begin picks the drop-down's output port 0,
                    // and End completes it on this node's input i.
                    dvm.ExecuteCommand(new DynamoModel.MakeConnectionCommand(node.GUID.ToString(), 0, PortType.Output, DynamoModel.MakeConnectionCommand.Mode.Begin));
                    dvm.ExecuteCommand(new DynamoModel.MakeConnectionCommand(GUID.ToString(), i, PortType.Input, DynamoModel.MakeConnectionCommand.Mode.End));
                }
                i++;
            }
        }


        // Stores the data passed in from Dynamo and passes it to the cloud
        private async void DataBridgeCallback(Object obj)
        {
            // Receives the list of input values that BuildOutputAst sent through DataBridge, one
            // entry per input port in port order. Nothing is sent, and _hasData stays false, when
            // GetFlattenedData finds a null or empty value or GetTopology finds mismatched shapes.
            Logging.Initialise();

            try
            {
                var data = GetFlattenedData(obj);
                if (data == null)
                {
                    return;
                }

                // GetTopology below requires every input to have the same flattened length, so the
                // first input gives the row count.
                var count = data.First().Value.Count;

                // Clears the warnings from the last run; inputs that differ in structure stop here
                // with their warning shown.
                ClearErrorsAndWarnings();
                if (!GetTopology(obj)) return;

                // Handle reporting if necessary
                var resultType = Call.ResultType.Mini;
                // The Report? input selects a full result with reports; otherwise a Mini result is
                // requested.
                if (_report)
                {
                    resultType = Call.ResultType.Full;
                }

                // Execute calculation and store responses
                if (resultType == Call.ResultType.Mini || count < _batchSize)
                {
                    // Mini results, and full results for fewer than _batchSize rows, go in one
                    // call where each input name maps to its whole flattened list.
                    var inputs = new Dictionary<string, object>();
                    foreach (var item in data)
                    {
                        inputs[item.Key] = item.Value;
                    }
                    // The job number and client name are set on the shared Client.Connection
                    // before each call.
                    Client.Connection.JobNumber = UserSettings.Get("jobNumber");
                    Client.Connection.ClientName = "dynamo";
                    var response = await Call.ExecuteCalculationAsync(Client.Connection, selectedCalc.CalcId, true, inputs, resultType);
                    _responses = response.ParseOutput();
                }
                else
                {
                    // Full results for _batchSize rows or more are split into row slices taken at
                    // the same positions from every input. With 250 rows and a batch size of 100,
                    // the slices are GetRange(0, 100), GetRange(100, 100) and GetRange(200, 50),
                    // since Math.Min caps the last end at count.
                    var subsets = new List<Dictionary<string, object>>();
                    var j = 0;
                    while (j < count)
                    {
                        var subset = new Dictionary<string, object>();
                        foreach (var item in data)
                        {
                            subset[item.Key] = item.Value.GetRange(j, Math.Min(j + _batchSize, count) - j);
                        }
                        subsets.Add(subset);
                        j += _batchSize;
                    }
                    _responses = new List<object>();
                    // Batches are awaited one after another and their parsed outputs appended, so
                    // _responses keeps the row order.
                    foreach (var subset in subsets)
                    {
                        Client.Connection.JobNumber = UserSettings.Get("jobNumber");
                        Client.Connection.ClientName = "dynamo";
                        var response = await Call.ExecuteCalculationAsync(Client.Connection, selectedCalc.CalcId, true, subset, resultType);
                        _responses.AddRange(response.ParseOutput());
                    }
                }
                

                // Once completed inform the DataBridge that we are good to go
                // Important to queue up correctly in order to not block the UI thread
                if (_responses != null)
                {
                    // _hasData makes the next BuildOutputAst emit output calls instead of another
                    // DataBridge request. BuildOutputAst resets it, which keeps the rerun from
                    // calling back again.
                    _hasData = true;
                    PopulateErrWarnRem();
                    // Headless runs expire directly; otherwise Expire, which changes ports and run
                    // settings, is dispatched to the UI thread.
                    if (Globals.IsHeadless) Expire();
                    else DispatchOnUIThread(() => Expire());
                }
            }
            catch (Exception e)
            {
                // Failures are reported to Sentry and shown on the node as a warning.
                SentrySdk.CaptureException(e);
                Warning(e.ToString(), true);
            }
        }

        /// <summary>
        /// Pairs the i-th DataBridge value with the i-th calculation input ordered by Index and
        /// flattens any nesting into one list per input name, so [[1, 2], [3]] becomes [1, 2, 3].
        /// The value after the inputs is read as the Report? flag; if it cannot be converted,
        /// _report keeps its previous value. Returns null when any flattened value is null or
        /// prints as an empty string, which makes DataBridgeCallback stop.
        /// </summary>
        public Dictionary<string, List<object>> GetFlattenedData(object obj)
        {
            var data = obj as ArrayList;
            // Input validation
            var fd = new Dictionary<string, List<object>>();
            for (int i = 0; i < selectedCalc.Inputs.Count; i++)
            {
                var name = selectedCalc.Inputs.OrderBy(x => x.Index).ToList()[i].Name;
                var input = data[i];
                var fdi = new List<object>();
                RecursivelyFlattenData(input, fdi);
                fd.Add(name, fdi);
            }
            try
            {
                _report = Convert.ToBoolean(data[selectedCalc.Inputs.Count]);
            }
            catch { }
            if (fd.Where(x => x.Value.Any(y => y == null) || x.Value.Any(y => string.IsNullOrEmpty(y.ToString()))).Any())
            {
                return null;
            }
            return fd;
        }

        /// <summary>
        /// Depth-first walk that appends leaves in order, so flattened positions line up with the
        /// leaf counts GetTopology records per branch.
        /// </summary>
        private void RecursivelyFlattenData(object obj, List<object> flattenedList)
        {
            if (obj is ArrayList)
            {
                foreach (var input in obj as ArrayList)
                {
                    RecursivelyFlattenData(input, flattenedList);
                }
                return;
            }
            flattenedList.Add(obj);
        }

        /// <summary>
        /// datacount and topology hold the leaf count and shape signature of the first input;
        /// GetTopology sets them and RestoreTopology reads the signature.
        /// </summary>
        private int datacount = 0;
        HashSet<string> _errors;
        HashSet<string> _warnings;
        HashSet<string> _remarks;
        /// <summary>
        /// Parsed outputs of the last run, concatenated across batches.
        /// </summary>
        List<object> _responses;
        /// <summary>
        /// Key under which RestoreTopology stores the rebuilt outputs in ComputeTempData; the
        /// emitted ComputeOutput calls pass it back.
        /// </summary>
        string _guid;
        /// <summary>
        /// Maps each output name to its port and to the values collected for it from every
        /// response, in response order.
        /// </summary>
        Dictionary<string, LayerData> _layers;
        bool _report;
        /// <summary>
        /// Working state of RecursivelyCreateTopology: the current path of list indexes and the
        /// leaf count per path key. GetTopology resets both for each input.
        /// </summary>
        List<int> branchIndexes = new List<int>();
        Dictionary<string, int> branches = new Dictionary<string, int>();
        string topology;

        /// <summary>
        /// Builds a shape signature for each input and requires every input to match the first. A
        /// signature lists path keys with leaf counts: [[1, 2], [3]] gives "0-2 1-1" with 3 leaves,
        /// and a flat [1, 2, 3] gives "0-3". A single value is first wrapped in a list, giving
        /// "0-1". Returns false on the first input whose signature or leaf count differs.
        /// </summary>
        private bool GetTopology(object obj)
        {
            topology = null;
            datacount = 0;

            var data = obj as ArrayList;
            for (int i = 0; i < selectedCalc.Inputs.Count; i++)
            {
                branches = new Dictionary<string, int>();
                branchIndexes = new List<int>();

                var input = data[i];
                if (input is ArrayList)
                {
                    RecursivelyCreateTopology(input as ArrayList);
                }
                else
                {
                    RecursivelyCreateTopology(new ArrayList() { input });
                }
                var topologyi = string.Join(" ", branches.Select(x => x.Key + "-" + x.Value));
                var datacounti = branches.Sum(x => x.Value);
                if (topology == null)
                {
                    topology = topologyi;
                    datacount = datacounti;
                    continue;
                }
                if (topology != topologyi || datacount != datacounti)
                {
                    Warning("All inputs must have the same data structure!", true);
                    // Stops at the first input that does not match, and DataBridgeCallback sends
                    // nothing.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Walks a list depth-first, pushing the index of each sub-list onto branchIndexes before
        /// recursing and popping it afterwards. A leaf found with an empty path, as at the top of a
        /// flat list, sets the path to [0]. Each leaf is then counted under its path joined with
        /// semicolons, for example "0;1" for leaves of list 1 inside list 0.
        /// </summary>
        private void RecursivelyCreateTopology(ArrayList list)
        {
            try
            {
                for (int i = 0; i < list.Count; i++)
                {
                    var item = list[i];
                    if (item is ArrayList)
                    {
                        branchIndexes.Add(i);
                        RecursivelyCreateTopology(item as ArrayList);
                        if (branchIndexes.Any()) branchIndexes.RemoveAt(branchIndexes.Count - 1);

                        continue;
                    }
                    if (!branchIndexes.Any())
                    {
                        branchIndexes.Add(0);
                    }
                    var key = string.Join(";", branchIndexes.Select(x => x.ToString()));
                    if (branches.ContainsKey(key))
                    {
                        branches[key] = branches[key] + 1;
                    }
                    else
                    {
                        branches[key] = 1;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are shown on the node instead of thrown, leaving the counts gathered so
                // far.
                Warning(e.Message, true);
            }
        }

        /// <summary>
        /// Rebuilds, for each output layer, the nesting the inputs had, using the saved topology.
        /// Each "path-count" entry takes the next count values from the layer's flat data and
        /// places them at that path; with topology "0-2 1-1" and data [a, b, c], the layer becomes
        /// [[a, b], [c]]. A single-entry topology is unwrapped one level, so "0-3" gives [a, b, c]
        /// and "0-1" gives just a. An empty topology passes each layer's LayerData object as is.
        /// </summary>
        private void RestoreTopology()
        {
            var restoredData = new Dictionary<string, object>();
            if (topology == "")
            {
                restoredData = _layers.ToDictionary(x => x.Key, x => (object)x.Value);
            }
            else
            {
                foreach (var layer in _layers)
                {
                    var restoredLayerData = new List<object>();
                    var topologies = topology.Split(' ').Where(x => x != "");
                    // subsetCount is the read position in the layer's flat data; it restarts for
                    // each layer and advances by elCount per entry.
                    subsetCount = 0;
                    foreach (var structure in topologies)
                    {
                        var b = structure.Split('-')[0].Split(';');
                        var branchIndexes = new List<int>();
                        foreach (var index in b)
                        {
                            branchIndexes.Add(Convert.ToInt32(index));
                        }
                        elCount = Convert.ToInt32(structure.Split('-')[1]);
                        RecursivelyCreateNestedLists(layer.Value.Data, restoredLayerData, branchIndexes, 0);
                    }
                    if (topologies.Count() == 1)
                    {
                        if (restoredLayerData[0] is List<object> && (restoredLayerData[0] as List<object>).Count == 1)
                        {
                            restoredData[layer.Key] = ((restoredLayerData[0] as List<object>)[0]);
                        }
                        else
                        {
                            restoredData[layer.Key] = restoredLayerData[0];
                        }
                    }
                    else
                    {
                        restoredData[layer.Key] = restoredLayerData;
                    }
                }
            }
            _guid = Guid.NewGuid().ToString();
            ComputeTempData.AddObjects(_guid, restoredData);
        }

        /// <summary>
        /// Descends the tree one path index per level, creating lists as needed. At the last index
        /// it appends elCount values read from subsetCount onward. The while loop makes
        /// tree[branchIndex] a list: an index past the end gets empty lists appended until it
        /// exists, and a non-list item at that index gets a new list inserted before it, shifting
        /// that item right.
        /// </summary>
        private void RecursivelyCreateNestedLists(List<object> list, List<object> tree, List<int> branchIndexes, int currentIndexPosition)
        {
            try
            {
                var branchIndex = branchIndexes[currentIndexPosition];
                while (tree.Count <= branchIndex || !(tree.ElementAt(branchIndex) is List<object>))
                {
                    if (tree.Count > branchIndex)
                    {
                        tree.Insert(branchIndex, new List<object>());
                    }
                    else
                    {
                        tree.Add(new List<object>());
                    }
                }
                if (branchIndexes.Count == currentIndexPosition + 1)
                {
                    // If we are on the last branch index then just add the data and exit the recursion
                    for (int i = 0; i < elCount; i++)
                    {
                        (tree[branchIndex] as List<object>).Add(list[subsetCount + i]);
                    }
                    // Advancing the shared read position lets the next topology entry continue
                    // where this one stopped.
                    subsetCount += elCount;
                    return;
                }
                RecursivelyCreateNestedLists(list, tree[branchIndex] as List<object>, branchIndexes, currentIndexPosition + 1);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Shared between RestoreTopology and RecursivelyCreateNestedLists instead of being passed
        /// as arguments.
        /// </summary>
        private int elCount;
        private int subsetCount;

        /// <summary>
        /// Row count at or above which full-report runs are split into separate calls.
        /// </summary>
        private int _batchSize = 100;
        private DateTime _lastSent = DateTime.Now;
        private bool _hasData = false;

        // Triggers node to refresh.
        private void Expire()
        {
            // Save new data
            GetLayers();
            // Set Output ports --- This causes multiple expires ---
            SetOutputs();
            // Restore topology using saved topology
            RestoreTopology();
            // Call base eval
            bool wasOnDemand = false;
            // GetLayers runs first because SetOutputs and RestoreTopology both read _layers. A
            // manual run type is switched to automatic around OnNodeModified(true) and then
            // restored, so the modification starts the second evaluation that reads the stored
            // results.
            if (Globals.Hwm.RunSettings.RunType == RunType.Manual)
            {
                wasOnDemand = true;
                Globals.Hwm.RunSettings.RunType = RunType.Automatic;
            }
            OnNodeModified(true);
            if (wasOnDemand)
            {
                Globals.Hwm.RunSettings.RunType = RunType.Manual;
            }
        }

        /// <summary>
        /// Collects messages from responses that are plain dictionaries with list values under
        /// "errors", "warnings" and "remarks"; the HashSets drop repeated messages across rows. It
        /// stops at the first response that is not a dictionary, and GetLayers reads DrameZoResult
        /// responses instead. An empty response list is reported as an error.
        /// </summary>
        private void PopulateErrWarnRem()
        {
            if (!_responses.Any())
            {
                Error("The calculation didn't return anything!");
            }

            foreach (var response in _responses)
            {
                var results = response as Dictionary<string, object>;
                if (results == null)
                {
                    return;
                }

                if (results.ContainsKey("errors") && results["errors"] is List<object> errors)
                {
                    foreach (var error in errors)
                    {
                        _errors.Add(error.ToString());
                    }
                }

                if (results.ContainsKey("warnings") && results["warnings"] is List<object> warnings)
                {
                    foreach (var warning in warnings)
                    {
                        _warnings.Add(warning.ToString());
                    }
                }

                if (results.ContainsKey("remarks") && results["remarks"] is List<object> remarks)
                {
                    foreach (var remark in remarks)
                    {
                        _remarks.Add(remark.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Turns the responses into layers keyed by output name. A DrameZoResult contributes one
        /// value per result item under its Symbol, plus Report and ReportHTML layers when present,
        /// and merges its errors, warnings and remarks. Any other response goes under a single
        /// "result" layer. Values are appended in response order, so index k of a layer belongs to
        /// response k when each response has that symbol once. Any exception ends the method,
        /// leaving the layers built so far.
        /// </summary>
        private void GetLayers()
        {
            try
            {
                _layers = new Dictionary<string, LayerData>();

                if (!_responses.Any())
                {
                    return;
                }

                foreach (var response in _responses)
                {
                    if (!(response is DrameZoResult result))
                    {
                        AddLayerItem("result", ParseResult(response), "No description is available for this result");
                        continue;
                    }

                    if (result.DrameZoResultItems != null && result.DrameZoResultItems.Any())
                    {
                        foreach (var item in result.DrameZoResultItems)
                        {
                            AddLayerItem(item.Symbol, ParseResult(item.Value), item.Description);
                        }
                    }

                    // Get errors, warnings, and remarks
                    if (result.Errors != null)
                    {
                        _errors.UnionWith(result.Errors);
                    }
                    if (result.Warnings != null)
                    {
                        _warnings.UnionWith(result.Warnings);
                    }
                    if (result.Remarks != null)
                    {
                        _remarks.UnionWith(result.Remarks);
                    }

                    // Report
                    if (result.DrameZoReport != null)
                    {
                        AddLayerItem("Report", result.DrameZoReport, "Calculation report");
                    }
                    if (result.DrameZoReport_HTML != null)
                    {
                        AddLayerItem("ReportHTML", result.DrameZoReport_HTML, "Calculation report in HTML");
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Leaves value types, strings and collections made only of them as they are. Anything else
        /// becomes a JSON string, so a nested object reaches Dynamo as text.
        /// </summary>
        private static object ParseResult(object result)
        {
            if (DynamoCanHandle(result))
            {
                return result;
            }
            if (result is IEnumerable<object> collection)
            {
                if (collection.All(x => DynamoCanHandle(x)))
                {
                    return result;
                }
            }
            
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Does Dynamo know how to handle this type? If not we should json it
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        private static bool DynamoCanHandle(object o)
        {
            // Value types, such as numbers and booleans, and strings pass; every other type,
            // including arrays and lists, returns false here.
            var type = o.GetType();
            if (type.IsValueType || type == typeof(string))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The first value seen for a name creates its output port, whose description shows that
        /// value's type; later values with the same name are only appended.
        /// </summary>
        private void AddLayerItem(string name, object value, string description)
        {
            if (!_layers.ContainsKey(name))
            {
                _layers[name] = new LayerData();
                _layers[name].Port = GetPort(name, value, description);
            }
            _layers[name].Data.Add(value);
        }

        /// <summary>
        /// The type name loses its "System." prefix, so a double gives "description (Double)"; if
        /// reading the type throws, the brackets stay empty.
        /// </summary>
        private PortModel GetPort(string key, object value, string description)
        {
            var type = "";
            try
            {
                type = value.GetType().ToString().Replace("System.", "");
            }
            catch { }
            var name = key;
            var desc = $"{description} ({type})";
            return new PortModel(PortType.Output, this, new PortData(name, desc));
        }

        /// <summary>
        /// Excludes string, which is enumerable over its characters.
        /// </summary>
        private bool IsEnumerable(object o)
        {
            var type = o.GetType();
            if (o is IEnumerable && type != typeof(string))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Re-applies the collected messages after BuildOutputAst has cleared the node's state.
        /// Errors and warnings are shown one per line, and remarks are appended to the calculation
        /// description in the tooltip.
        /// </summary>
        private void HandleErrorsWarningsRemarks()
        {
            if (_errors.Any())
            {
                Error("\n" + string.Join("\n", _errors.ToList()));
            }

            if (_warnings.Any())
            {
                Warning("\n" + string.Join("\n", _warnings.ToList()), true);
            }

            if (_remarks.Any())
            {
                ToolTipText = selectedCalc.Description + "\n" + string.Join("\n", _remarks.ToList());
            }
        }

        /// <summary>
        /// Removes output ports whose names no longer match a layer, walking backwards so removals
        /// do not shift ports still to be checked, then appends ports for new layer names. Matching
        /// ports keep their existing objects and positions.
        /// </summary>
        private void SetOutputs()
        {
            for (int i = OutPorts.Count() - 1; i >= 0; i--)
            {
                if (!_layers.Values.Any(x => x.Port.Name == OutPorts[i].Name))
                {
                    OutPorts.RemoveAt(i);
                }
            }
            var portNames = OutPorts.Select(x => x.Name).ToList();
            foreach (var output in _layers)
            {
                if (!portNames.Contains(output.Value.Port.Name))
                {
                    OutPorts.Add(output.Value.Port);
                }
            }
            RegisterAllPorts();
        }

        /// <summary>
        /// Called on each evaluation. Without a calculation, or with any input unconnected, it
        /// outputs null. On the first pass it creates empty message sets and emits only a
        /// DataBridge call carrying all input values, which reaches DataBridgeCallback. After
        /// Expire sets _hasData, the next pass clears the flag, shows the messages and assigns
        /// output i from Functions.ComputeOutput(_guid, i).
        /// </summary>
        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            ClearErrorsAndWarnings();
            if (selectedCalc == null || InPorts.Any(x => x.Connectors.Count == 0) || InPorts.Count == 0)
            {
                return new[]
                {AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), AstFactory.BuildNullNode())};
            }

            var outputAssigment = new List<ProtoCore.AST.AssociativeAST.AssociativeNode>();
            if (!_hasData)
            {
                _errors = new HashSet<string>();
                _warnings = new HashSet<string>();
                _remarks = new HashSet<string>();
                outputAssigment.Add(AstFactory.BuildAssignment(
                    AstFactory.BuildIdentifier(AstIdentifierBase + "_dummy"),
                    DataBridge.GenerateBridgeDataAst(GUID.ToString(),
                        AstFactory.BuildExprList(inputAstNodes))));
            }
            else
            {
                _hasData = false;
                HandleErrorsWarningsRemarks();
                for (int outputIndex = 0; outputIndex < _layers.Count(); outputIndex++)
                {
                    var functionCall = AstFactory.BuildFunctionCall(
                        new Func<string, int, object>(Functions.ComputeOutput),
                        new List<ProtoCore.AST.AssociativeAST.AssociativeNode>()
                        {
                            AstFactory.BuildStringNode(_guid),
                            AstFactory.BuildIntNode(outputIndex)
                        });
                    outputAssigment.Add(AstFactory.BuildAssignment(
                        GetAstIdentifierForOutputIndex(outputIndex),
                        functionCall));
                }

            }

            return outputAssigment;
        }

        /// <summary>
        /// Saves the chosen calculation as UTF-8 JSON, Deflate-compressed and Base64-encoded, in
        /// the "method" attribute of a child "DrameZo" element. Nothing is added when no
        /// calculation is chosen.
        /// </summary>
        protected override void SerializeCore(XmlElement element, SaveContext context)
        {
            base.SerializeCore(element, context);

            if (selectedCalc == null)
            {
                return;
            }

            using (var originalStream = new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(selectedCalc))))
            {
                // Compress calc
                using (MemoryStream compressedStream = new MemoryStream())
                using (var compressionStream = new DeflateStream(compressedStream, CompressionMode.Compress))
                {
                    originalStream.CopyTo(compressionStream);
                    // Closing the Deflate stream flushes its last block into compressedStream, and
                    // ToArray still works on a closed MemoryStream, so the encoded bytes are
                    // complete.
                    compressionStream.Close();

                    var compressedString = Convert.ToBase64String(compressedStream.ToArray());

                    XmlElement outEl = element.OwnerDocument.CreateElement("DrameZo");
                    outEl.SetAttribute("method", compressedString);
                    element.AppendChild(outEl);
                }
            }
        }

        /// <summary>
        /// Reverses SerializeCore: decodes, inflates and parses the "method" attribute into
        /// selectedCalc and rebuilds the input ports. Because selectedCalc is then set,
        /// SelectMethod will not open the picker. Other attributes are only logged, and the loop
        /// stops after the first "DrameZo" element that has attributes.
        /// </summary>
        protected override void DeserializeCore(XmlElement element, SaveContext context)
        {
            base.DeserializeCore(element, context);

            foreach (XmlNode subNode in element.ChildNodes)
            {
                if (subNode.Name.Equals("DrameZo") && subNode.Attributes != null &&
                    subNode.Attributes.Count > 0)
                {
                    foreach (XmlAttribute attr in subNode.Attributes)
                    {
                        if (attr.Name == "method")
                        {
                            using (var compressedStream = new MemoryStream(Convert.FromBase64String(attr.Value)))
                            using (var decompressionStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
                            using (var decompressedStream = new MemoryStream())
                            {
                                decompressionStream.CopyTo(decompressedStream);
                                decompressionStream.Close();
                                selectedCalc = JsonConvert.DeserializeObject<Calc>(Encoding.UTF8.GetString(decompressedStream.ToArray()));
                                SetInputs();
                            }
                            continue;
                        }
                        Log($"{attr.Name} attribute could not be deserialized for {this.GetType()}");
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// The callback is keyed by the node GUID, the same key BuildOutputAst passes to
        /// GenerateBridgeDataAst, which is how input values reach DataBridgeCallback.
        /// </summary>
        protected override void OnBuilt()
        {
            base.OnBuilt();
            // Register the node with the bridge so that we can be called back to get data later
            DataBridge.Instance.RegisterCallback(GUID.ToString(), DataBridgeCallback);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Unregistering by the same GUID stops the bridge from calling back into a removed
            // node.
            DataBridge.Instance.UnregisterCallback(GUID.ToString());
        }

        /// <summary>
        /// The chosen calculation. It is null until picked in SelectMethod or loaded in
        /// DeserializeCore, and while it is null the node outputs null.
        /// </summary>
        public Calc selectedCalc;
        /// <summary>
        /// Used for the delete command and for creating, connecting and placing drop-downs; both
        /// must be set before SelectMethod runs.
        /// </summary>
        internal DynamoViewModel dvm;
        internal NodeViewModel nodeViewModel;
    }
}
