/*
 * Holds a stored sample for a calculation: its ids, title, description and the named input values
 * that make it up.
 */
using System.Collections.Generic;

namespace Cyredor.Compute.Excel.Domain
{
    public class DrameZoCalcSample
    {
        public int CalcSampleId { get; set; }
        public int CalcId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public IEnumerable<DrameZoSampleInput> CalcSampleInputs { get; set; }
    }
}
