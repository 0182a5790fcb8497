using System.Collections.Generic;
using System.Linq;
using Cyredor.Compute.Models;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace Cyredor.Compute.Excel
{
    public static partial class TemplateUtils
    {
        /// <summary>
        /// The addresses of the non-empty cells in the block the template would cover from the active
        /// cell: a header, a description and a value row, one column per input and per output (one
        /// for the default output).
        /// </summary>
        public static bool TryGetNonEmptyCellsInRange(Calc calculation, out IEnumerable<string> nonEmptyCells)
        {
            Range currentCell = ExcelResources.XlApp.ActiveCell;
            int columns = calculation.Inputs.Count + (calculation.Outputs.Count != 0 ? calculation.Outputs.Count : 1);
            nonEmptyCells = (from row in Enumerable.Range(0, 3)
                             from column in Enumerable.Range(0, columns)
                             let cell = currentCell.get_Offset(row, column)
                             where cell.Value != null && !string.IsNullOrEmpty(cell.Value.ToString())
                             select (string)cell.get_Address(false, false)).ToList();
            return nonEmptyCells.Any();
        }

        /// <summary>
        /// Writes the calculation's formula under the first output header, taking the value row's
        /// input cells as its arguments.
        /// </summary>
        private static void InsertCalculationFormula(Calc calculation, Range currentCell)
        {
            var inputs = string.Join(",", Enumerable.Range(0, calculation.Inputs.Count).Select(i => currentCell.get_Offset(2, i).get_Address(false, false)));
            SetFormula(currentCell.get_Offset(2, calculation.Inputs.Count), Helpers.ConstructCalculationName(calculation), inputs);
        }
    }
}
