/*
 * Pairs a list of values, empty at construction, with one Dynamo port.
 */
using Dynamo.Graph.Nodes;
using System.Collections.Generic;

namespace Cyredor.Compute.Dyn
{
    public class LayerData
    {
        public List<object> Data { get; set; }
        public PortModel Port { get; set; }
        public LayerData()
        {
            Data = new List<object>();
        }
    }
}
