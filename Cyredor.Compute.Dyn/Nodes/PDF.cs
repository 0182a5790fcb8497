/*
 * Defines a Dynamo node with five inputs that compiles into a call to the DynFunctions PDF.Create
 * function, whose boolean result becomes the node's only output. If any input port is unconnected,
 * the output is set to null and no call is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyredor.Compute.DynFunctions;
using Dynamo.Graph.Nodes;
using ProtoCore.AST.AssociativeAST;

namespace Cyredor.Compute.Dyn.Nodes
{
    [NodeName("PDF")]
    [NodeDescription("Print HTML to PDF with an Cyredor border")]
    [NodeCategory("Cyredor")]
    [InPortNames("Directory", "Filename", "HTML", "Author", "Overwrite?")]
    [InPortTypes("string", "string", "string", "string", "bool")]
    [InPortDescriptions("Directory (folder) to plate the generated pdf within", "Filename of the generated pdf", "HTML to pass to the pdf generator", "Author name to be printed on the headed sheet (keep short e.g. initials)", "If true component will overwrite files if they exist at the path")]
    [OutPortNames("Printed?")]
    [OutPortTypes("bool")]
    [OutPortDescriptions("Returns true when printed")]
    [IsDesignScriptCompatible]
    public class PDF : NodeModel
    {
        public PDF()
        {
            // Ports are built from the attributes above, so the order of the five input names and
            // types must match the input indexes 0 to 4 used below.
            RegisterAllPorts();
        }

        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            // With one input missing, null is returned.
            if (InPorts.Any(x => x.Connectors.Count == 0)) return new[] { AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), AstFactory.BuildNullNode()) };

            // The first five type arguments are the parameter types and the last is the return
            // type, matching Create.
            var func = AstFactory.BuildFunctionCall<
                string,
                string,
                string,
                string,
                Boolean,
                Boolean
            >(
                Cyredor.Compute.DynFunctions.PDF.Create,
                new List<AssociativeNode>() { inputAstNodes[0], inputAstNodes[1], inputAstNodes[2], inputAstNodes[3], inputAstNodes[4] }
            );

            return new[] { AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), func) };
        }
    }
}
