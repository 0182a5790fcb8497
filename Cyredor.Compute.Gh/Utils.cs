/*
 * Shared helpers: a static JobNumber field and a factory that builds a drop-down value list placed
 * relative to a given point.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using System.Collections.Generic;
using System.Drawing;

namespace Cyredor.Compute.Gh
{
    public static class Utils
    {
        public static string JobNumber = "";

        /// <summary>
        /// Create a new GH_ValueList object with one selection
        /// </summary>
        public static GH_ValueList CreateDropDown(string name, List<string> values, float x, float y)
        {
            GH_ValueList valueList = new GH_ValueList();
            // Attributes must exist before Attributes.Pivot is set below.
            valueList.CreateAttributes();
            valueList.Name = name;
            valueList.NickName = name + ":";
            valueList.Description = "Select an option...";
            valueList.ListMode = GH_ValueListMode.DropDown;

            valueList.ListItems.Clear();
            for (int i = 0; i < values.Count; i++)
            {
                var value = values[i];
                valueList.ListItems.Add(new GH_ValueListItem(value, $"\"{value}\""));
            }
    
            valueList.Attributes.Pivot = new PointF(x - 250, y + 14);
            return valueList;
        }

    } // end of class utils
}
