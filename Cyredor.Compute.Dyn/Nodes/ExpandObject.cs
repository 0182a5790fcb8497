/*
 * A node that turns a DesignScript Dictionary arriving on its single input into one output port
 * per key. It uses two passes: BuildOutputAst first emits a data-bridge expression, then the VM
 * calls DataBridgeCallback with the evaluated input, and the callback stores the dictionary in
 * ComputeTempData under a new guid, sets _hasData and runs Expire. Expire rebuilds the ports only
 * when the key names differ and forces a rerun, in which BuildOutputAst emits one
 * Functions.ComputeOutputExpando(guid, key) call per key and clears _hasData. Globals supplies the
 * workspace run settings and tells whether a UI thread exists.
 */
using Cyredor.Compute.DynFunctions;
using Autodesk.DesignScript.Runtime;
using DesignScript.Builtin;
using Dynamo.Graph.Nodes;
using Dynamo.Graph.Workspaces;
using Dynamo.Models;
using Dynamo.Utilities;
using Newtonsoft.Json;
using ProtoCore.AST.AssociativeAST;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using VMDataBridge;

namespace Cyredor.Compute.Dyn.Nodes
{
    [NodeName("Expand Object")]
    [NodeDescription("Expand an object or a dictionary to its fields")]
    [NodeCategory("Cyredor")]

    public class ExpandObject : NodeModel
    {
        [JsonConstructor]
        private ExpandObject(IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts) : base(inPorts, outPorts)
        {
        }

        /// <summary>
        /// True only between a successful callback and the next BuildOutputAst, which clears it.
        /// </summary>
        bool _hasData = false;
        string _guid;
        /// <summary>
        /// The last dictionary received; its key order sets both the port order and the output
        /// index order.
        /// </summary>
        Dictionary _tempData;

        public ExpandObject()
        {
            InPorts.Add(new PortModel(PortType.Input, this, new PortData("Object", "Object to expand")));

            RegisterAllPorts();
        }

        // Runs on any change to the input values               
        /// <summary>
        /// Callback action when input data is changes
        /// </summary>
        private void DataBridgeCallback(object obj)
        {
            // Any exception in this body, such as a non-list obj or an input without a connector,
            // is rethrown as a WarningException with a fixed message.
            try
            {
                //Get the input variable values
                ArrayList data = obj as ArrayList;
                // A null input restores the default name and returns, leaving the ports and
                // _hasData as they were.
                if (data[0] == null)
                {
                    Name = "Expand Object";
                    return;
                }

                // Parse data into dictionary
                _tempData = data[0] as Dictionary;
                if(_tempData == null)
                {
                    // Input that is not a dictionary removes every output port and marks the node
                    // with an error instead of expanding it.
                    OutPorts.RemoveAll(p => true);
                    Error("Input is not a dictionary");
                    Name = "Expand Object";
                    return;
                }

                ClearErrorsAndWarnings();

                // The node takes the upstream node's name plus (EO), so an upstream node named
                // Results gives Results (EO); this reads the first connector of input 0.
                Name = InPorts[0].Connectors[0].Start.Owner.Name + " (EO)";


                // Each new input gets a fresh guid, so the next output AST reads the dictionary
                // stored here.
                _guid = Guid.NewGuid().ToString();

                ComputeTempData.AddObjects(_guid, _tempData);

                _hasData = true;

                // With no Dynamo window there is no UI thread to dispatch to, so Expire runs at
                // once on the calling thread.
                if (Globals.IsHeadless)
                {
                    Expire();
                    return;
                }

                DispatchOnUIThread(delegate
                {
                    Expire();
                });
                
            }
            catch (Exception)
            {
                //Show error message
                throw new WarningException("Input is not a valid object");
            }
        }

        private void Expire()
        {
            SetOutputs();

            // custom expire pattern
            // replacing run type to explicit for one run to ensure update of values
            // See NodeModel.Modified() for alternative (standard) update loop
            bool resetToManual = false;
            // Globals.Hwm must have been set by the extension before this runs, or this line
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
            // Detect if nothing has changed by comparing strings with property names
            // Add checks for InPorts as this works on OutPorts only
            if (OutPorts.Any() && _tempData != null && string.Join("", OutPorts.Select(x => x.Name).ToList()) == string.Join("", _tempData.Keys.ToList()))
            {
                // Example: ports x and y and keys x and y both join to xy, so the existing ports
                // and their connectors are kept.
                return;
            }

            // wipe out anything which has already been set
            OutPorts.RemoveAll(p => true);

            if (_tempData != null)
            {
                // recreate ports
                foreach (string key in _tempData.Keys)
                {
                    // Both the port name and its description are the key, in the dictionary's key
                    // order.
                    OutPorts.Add(new PortModel(PortType.Output, this, new PortData(key, key)));
                }
            }

            RegisterAllPorts();
        }

        // This happens anytime an input port value changes
        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            // With no input or an unconnected input, only output 0 is set, to null, and no bridge
            // call is made.
            if (InPorts.Any(x => x.Connectors.Count == 0) || InPorts.Count == 0)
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
                // The dummy assignment only makes the VM evaluate the input and pass it to the
                // callback registered under this node's GUID.
                nodes.Add(AstFactory.BuildAssignment(
                AstFactory.BuildIdentifier(AstIdentifierBase + "_dummy"),
                VMDataBridge.DataBridge.GenerateBridgeDataAst(GUID.ToString(), AstFactory.BuildExprList(inputAstNodes))));
            }
            else
            {
                // reset flag
                _hasData = false;

                int i = 0;
                // Index i counts the keys in the same order SetOutputs used, so output i reads the
                // key named on port i; keys a and b give output 0 as ComputeOutputExpando(guid, a)
                // and output 1 as ComputeOutputExpando(guid, b).
                foreach (string key in _tempData.Keys)
                {
                    var functionBeingBuild = AstFactory.BuildFunctionCall<string, string, object>(
                    Cyredor.Compute.DynFunctions.Functions.ComputeOutputExpando,
                    new List<AssociativeNode> { AstFactory.BuildStringNode(_guid), AstFactory.BuildStringNode(key) });

                    nodes.Add(AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(i), functionBeingBuild));
                    i++;
                }                
            }

            return nodes;
        }

        /// <summary>
        /// Builds a literal assignment to output i: double and int values become numeric nodes and
        /// any other type becomes its ToString text; the value must match the given type or the
        /// cast throws.
        /// </summary>
        BinaryExpressionNode BuildAssignment(int i, object value, Type type)
        {
            AssociativeNode outNode;
            if (type == typeof(double))
            {
                outNode = AstFactory.BuildDoubleNode((double)value);
            }
            else if (type == typeof(int))
            {
                outNode = AstFactory.BuildIntNode((int)value);
            }
            else
            {
                outNode = AstFactory.BuildStringNode(value.ToString());
            }
    
            return AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(i), outNode);
        }

        protected override void OnBuilt()
        {
            base.OnBuilt();
            // Register callbacks with data bridge
            var data_bridge_guid = this.GUID.ToString();
            // Registered after each build under the node GUID that the bridge AST carries.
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
