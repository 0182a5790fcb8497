/*
 * A test node that, once its input is connected, calls a remote computation with fixed inputs and
 * turns the reply into output ports. BuildOutputAst first emits a data-bridge expression; when the
 * VM evaluates it, DataBridgeCallback (registered in OnBuilt) awaits ComputeConnect.Run, sets
 * _hasData and dispatches Expire to the UI thread. Expire builds ports in SetOutputs, stores the
 * outputs in ComputeTempData under a new guid and forces a rerun, so BuildOutputAst now emits
 * Functions.ComputeOutput calls by index and clears _hasData. Builds therefore alternate between
 * the bridge pass and the output pass.
 */
using Cyredor.Compute.DynFunctions;
using Dynamo.Graph.Nodes;
using Dynamo.Models;
using ProtoCore.AST.AssociativeAST;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autodesk.DesignScript.Runtime;
using Newtonsoft.Json;
using System.Collections;
using DesignScript.Builtin;
using Dynamo.Utilities;
using Dynamo.Graph.Workspaces;
using CoreNodeModels;


namespace Cyredor.Compute.Dyn.Nodes
{
    [NodeName("TEST")]
    [NodeDescription("Run calculations in the cloud")]
    [NodeCategory("Cyredor")]

    public class ComputeDynTest : NodeModel
    {
        /// <summary>
        /// Used by Json.NET when a saved graph is loaded, so the ports come from the file rather
        /// than from the public constructor.
        /// </summary>
        [JsonConstructor]
        private ComputeDynTest(IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts) : base(inPorts, outPorts)
        {
        }           

        /// <summary>
        /// Set by the callback and cleared by the next BuildOutputAst; it decides which of the two
        /// passes that build emits.
        /// </summary>
        public bool _hasData = false;
        object _response;
        /// <summary>
        /// Key under which the last outputs were stored in ComputeTempData; it is baked into the
        /// output AST as a string literal.
        /// </summary>
        public string _guid;
        public Dictionary<string, object> _tempData;
        public bool firstStartAfterOpen = false;

        /// <summary>
        /// A new node gets one input, a, and no outputs until the first reply arrives.
        /// </summary>
        public ComputeDynTest()
        {
            InPorts.Add(new PortModel(PortType.Input, this, new PortData("a", "aaa")));

            RegisterAllPorts();
        }

        DateTime _lastSent;
        // Runs on any change to the input values               
        /// <summary>
        /// Callback action when input data is changes
        /// </summary>
        private async void DataBridgeCallback(object obj)
        {
            try
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("equivalentRoughness", 1);
                data.Add("pipeSize", 2);
                data.Add("grade", 1);
                data.Add("proportionalFlowDepth", 1);

                // The input value in obj is not used: every call sends the same four numbers to
                // the same fixed id, with -1 and no cancellation.
                _response = await ComputeConnect.ComputeConnect.Run("57ed23dc-3c0f-4b74-9cda-4d3fc4dc947b", data, -1, CancellationToken.None);
                _hasData = true;

                System.Diagnostics.Debug.WriteLine("Write from IOP");
                // Dispatched to the UI thread like ExpandObject does, so the ports exist before
                // the build that Expire triggers.
                DispatchOnUIThread(() => Expire());
            }
            catch (Exception e)
            {
                // A failed call, including one that fails after the await, shows as a warning on
                // the node and leaves _hasData as it was.
                Warning(e.Message);
            }
        }

        private void Expire()
        {
            SetOutputs();

            // custom expire pattern
            // replacing run type to explicit for one run to ensure update of values
            // See NodeModel.Modified() for alternative (standard) update loop
            bool resetToManual = false;
            // Globals.Hwm must already have been set by the extension's Ready, or this line
            // throws.
            if (Globals.Hwm.RunSettings.RunType == RunType.Manual)
            {
                resetToManual = true;
                Globals.Hwm.RunSettings.RunType = RunType.Explicit;
            }

            OnNodeModified(true);

            if (resetToManual)
            {
                Globals.Hwm.RunSettings.RunType = RunType.Manual;
            }
        }

        private void SetOutputs()
        {
            // Chooses the output layout: a non-null result key in any case gives result and full
            // output; otherwise a results dictionary is flattened, plus full output; otherwise the
            // reply is used as it is. Example: a reply of Result 4 and t 1 yields the ports result
            // and full output.
            _tempData = new Dictionary<string, object>();
            var response = _response as Dictionary<string, object>;
            var resultKeys = response.Keys.Where(x => x.ToLowerInvariant() == "result");
            var resultsKeys = response.Keys.Where(x => x.ToLowerInvariant() == "results");

            if (resultKeys.Any() && response[resultKeys.First()] != null)
            {
                _tempData.Add("result", response[resultKeys.First()]);
                _tempData.Add("full output", _response);
            }
            else if (resultsKeys.Any() && response[resultsKeys.First()] != null && response[resultsKeys.First()] is Dictionary<string, object>)
            {
                foreach (var pair in response[resultsKeys.First()] as Dictionary<string, object>)
                {
                    _tempData.Add(pair.Key, pair.Value);
                }
                _tempData.Add("full output", _response);
            }
            else
            {
                _tempData = response;
            }

            // Runs only once per session to create correct number and naming of output ports
            if (OutPorts.Count == 0)
            {
                // Ports take the keys of _tempData in order; later replies with other keys keep
                // the old ports.
                for (int i = 0; i < _tempData.Count(); i++)
                {
                    var key = _tempData.ElementAt(i).Key;
                    OutPorts.Add(new PortModel(PortType.Output, this, new PortData(key, key)));
                }
                RegisterAllPorts();
            }

            // A fresh guid per reply, so the output AST built next refers to this reply's data.
            _guid = Guid.NewGuid().ToString();

            ComputeTempData.AddObjects(_guid, _tempData);
        }

        // This happens anytime an input port value changes
        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            // With no inputs or any unconnected input, only output 0 is set, to null, and no
            // bridge call is made, so no request is sent.
            if(InPorts.Any(x=>x.Connectors.Count == 0) || InPorts.Count == 0)
            {
                return new[]
                {
                    AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), AstFactory.BuildNullNode())
                };
            }
         
            List<AssociativeNode> nodes = new List<AssociativeNode>();

            // If node has no data, return dummy node and cache value for calling DataBridge with
            if (!_hasData)
            {
                // The dummy assignment only makes the VM evaluate the inputs and pass them to the
                // callback registered under this node's GUID.
                nodes.Add(AstFactory.BuildAssignment(
                AstFactory.BuildIdentifier(AstIdentifierBase + "_dummy"),
                VMDataBridge.DataBridge.GenerateBridgeDataAst(GUID.ToString(), AstFactory.BuildExprList(inputAstNodes))));

                
            }
            else
            {
                // reset flag
                _hasData = false;

                // assign output node values, to the ports made from the first response
                for (int i = 0; i < Math.Min(_tempData.Count(), OutPorts.Count); i++)
                {
                    // Output i becomes Functions.ComputeOutput(_guid, i); the Math.Min bound keeps
                    // i below both the port count and the entry count, so 3 entries but 2 ports
                    // yield outputs 0 and 1.
                    var functionBeingBuild = AstFactory.BuildFunctionCall<string, int, object>(
                    Functions.ComputeOutput,
                    new List<AssociativeNode> { AstFactory.BuildStringNode(_guid), AstFactory.BuildIntNode(i) });

                    nodes.Add(AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(i), functionBeingBuild));
                }               
            }

            return nodes;
        }

        protected override void OnBuilt()
        {
            base.OnBuilt();
            // Register callbacks with data bridge
            var data_bridge_guid = this.GUID.ToString();
            // Registered after each build under the node GUID that the bridge AST carries, so the
            // dummy evaluation reaches DataBridgeCallback.
            VMDataBridge.DataBridge.Instance.RegisterCallback(data_bridge_guid, DataBridgeCallback);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Unregistering stops the bridge from calling into a disposed node.
            VMDataBridge.DataBridge.Instance.UnregisterCallback(this.GUID.ToString());
        }
    }
}
