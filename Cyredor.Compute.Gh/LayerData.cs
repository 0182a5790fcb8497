/*
 * Pairs a list of objects with a generic-object parameter; Data starts empty and Param stays null
 * until it is assigned.
 */
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

using Cyredor.Compute.Gh.Properties;

using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Cyredor.Compute.Gh
{
    public class LayerData
    {
        public List<object> Data {  get; set; }
        public Param_GenericObject Param { get; set; }

        public LayerData()
        {
            Data = new List<object>();
        }
    }
}
