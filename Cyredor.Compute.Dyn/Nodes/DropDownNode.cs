/*
 * A drop-down node whose entries come from a string list given at construction; its output is the
 * position of the selected entry, not its text. Only the list constructor fills _items, so the
 * other two constructors leave it empty.
 */
using CoreNodeModels;
using Dynamo.Graph.Nodes;
using ProtoCore.AST.AssociativeAST;
using System.Collections.Generic;

namespace Cyredor.Compute.Dyn.Nodes
{
    [NodeName("DropDownNode")]
    [NodeDescription("Cyredor custom drop down node")]
    [NodeCategory("Cyredor")]
    public class DropDownNode : DSDropDownBase
    {
        List<string> _items = new List<string>();
        public DropDownNode() : base("item") { }

        public DropDownNode(List<string> items) : base("item")
        {
            _items = items;
        }

        [Newtonsoft.Json.JsonConstructor]
        public DropDownNode(IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts) : base("item", inPorts, outPorts) { }
       
        protected override SelectionState PopulateItemsCore(string currentSelection)
        {
            Items.Clear();

            int j = 0;
            foreach (var item in _items)
            {
                // Each entry stores its index as its value, which BuildOutputAst later emits.
                Items.Add(new DynamoDropDownItem(item, j));
                j++;
            }

            // Every repopulation selects the first entry, whatever currentSelection held.
            SelectedIndex = 0;

            return SelectionState.Restore;
        }

        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            // With no selection the output is null.
            if (SelectedIndex == -1)
            {
                return new[]
                {
                    AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), AstFactory.BuildNullNode())
                };
            }
            
            // Example: with entries a, b and c and b chosen, Items[1].Item is 1, so the output is
            // the integer 1.
            var outNode = AstFactory.BuildIntNode((int)Items[SelectedIndex].Item);

            var innerNode = AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), outNode);
            return new List<AssociativeNode> { innerNode };
        }
    }
}
