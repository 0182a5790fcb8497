/*
 * Builds a calculation template on the worksheet, starting at the active cell. Row 0 holds bold,
 * coloured headers and row 1 holds descriptions, with inputs first and outputs in the columns
 * after them. Row 2 holds the first fetched sample value for each input, plus list-validation
 * dropdowns for inputs with fixed values or a boolean type. After the cells are filled, an
 * analytics event is sent with the add-in version and the calculation's identifiers. Column
 * positions come from each input's position in calculation.Inputs throughout, so headers, samples
 * and dropdowns line up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Cyredor.Compute.Excel.Domain;
using Cyredor.Compute.Excel.Exceptions;
using Cyredor.Compute.Connect;
using Cyredor.Compute.DesktopUtils;
using Cyredor.Compute.Excel.Models;
using Cyredor.Compute.Excel.Services;
using Cyredor.Compute.Models;
using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;
using Range = Microsoft.Office.Interop.Excel.Range;
using PostHog = Cyredor.Compute.DesktopUtils.PostHog;

namespace Cyredor.Compute.Excel
{
    public static partial class TemplateUtils
    {
        /// <summary>
        /// Reports 3 columns, and rows equal to inputs plus outputs, counting at least one output.
        /// For example, 4 inputs and 0 outputs give "3 by 5".
        /// </summary>
        public static string GetTemplateSizeDescription(Calc calculation)
        {
            int columns = 3;
            int numberOfInputs = calculation.Inputs.Count;
            int numberOfOutputs = calculation.Outputs.Count != 0 ? calculation.Outputs.Count : 1;
            int rows = numberOfInputs + numberOfOutputs;
            return $"{columns} by {rows}";
        }

        public static async Task InsertCalculationTemplate(Calc calculation)
        {
            // Every cell written below is an offset from this cell, so the template goes wherever
            // the selection is.
            Range currentCell = ExcelResources.XlApp.ActiveCell;

            InsertCalculationHeaders(calculation, currentCell);

            IEnumerable<DrameZoCalcSample> drameZoCalcSamples = await FetchCalculationSampleInputs(calculation);
            // Only the first sample is written. With no samples, row 2 is left for dropdowns and
            // manual entry.
            if (drameZoCalcSamples.Any())
            {
                InsertCalculationSampleInput(calculation, drameZoCalcSamples.First(), currentCell);
            }

            InsertDropdownCells(calculation, currentCell);
            InsertCalculationFormula(calculation, currentCell);

            var data = new Dictionary<string, object>()
            {
                ["installedVersion"] = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                ["client"] = ClientApplication.Excel.ToString(),
                ["calculation"] = new
                {
                    PersistentCalcID = calculation.PersistentCalcID,
                    Id = calculation.CalcId,
                    Name = calculation.Name,
                    Fullname = calculation.Fullname,
                    LibraryVersion = calculation.LibraryVersion,
                }
            };
            PostHog.SendToPostHog("ExcelTemplate", data);
        }

        public static async Task<IEnumerable<DrameZoCalcSample>> FetchCalculationSampleInputs(Calc calculation)
        {
            var path = $"calcSamples?calcId={calculation.CalcId}";
            var s = await Call.GenericAsync(Client.Connection, path, "", CallType.INFERRED);
            // Property names match the JSON case-insensitively.
            return JsonSerializer.Deserialize<DrameZoCalcSample[]>(s, new JsonSerializerOptions { PropertyNameCaseInsensitive = true } );
        }

        private static void InsertDropdownCells(Calc calculation, Range currentCell)
        {
            for (int i = 0; i < calculation.Inputs.Count; i++)
            {
                var input = calculation.Inputs[i];
                // A non-empty Values list takes precedence. Otherwise a type of "System.Boolean"
                // or "bool" gets a TRUE/FALSE list.
                if (input.Values != null && input.Values.Count > 0)
                {
                    InsertDropdownCell(i, input.Values, currentCell);
                }
                else if (string.Equals(input.Type, "System.Boolean") || string.Equals(input.Type, "bool"))
                {
                    InsertDropdownCell(i, new List<string> { "TRUE", "FALSE" }, currentCell);
                }
            }
        }

        private static void InsertDropdownCell(int columnOffset, IEnumerable<string> values, Range currentCell)
        {
            Validation validation = currentCell.get_Offset(2, columnOffset).Validation;
            // Clears any existing rule on the cell before adding the new list rule.
            validation.Delete();
            // The values are comma-joined into the list source, so a value that itself contains a
            // comma shows up as two entries.
            validation.Add(XlDVType.xlValidateList,
                XlDVAlertStyle.xlValidAlertStop,
                XlFormatConditionOperator.xlBetween,
                string.Join(",", values), Type.Missing);
            validation.IgnoreBlank = true;
            validation.InCellDropdown = true;
        }

        private static void InsertCalculationSampleInput(
            Calc calculation,
            DrameZoCalcSample drameZoCalcSample,
            Range currentCell)
        {
            // ToDictionary throws if two inputs share a name. A sample input whose name is not
            // among the calculation's inputs throws at the lookup below.
            var inputNameToIndexMap = calculation.Inputs
                .Select((input, index) => new { Name = input.Name, Index = index }).ToDictionary(x => x.Name, x => x.Index);

            foreach (var calcSampleInput in drameZoCalcSample.CalcSampleInputs)
            {
                var columnIndex = inputNameToIndexMap[calcSampleInput.Name];
                currentCell.get_Offset(2, columnIndex).Value = calcSampleInput.Value;
            }
        }

        private static void SetFormula(Range cell, string calcName, string inputs)
        {
            // For example, calcName "Foo" and inputs "A3,B3" give "=Foo(A3,B3)". Excel treats the
            // leading "=" as a formula.
            var formula = $"={calcName}({inputs})";
            cell.Value = formula;
        }

        private static void InsertCalculationHeaders(Calc calculation, Range currentCell)
        {
            var numberOfInputs = calculation.Inputs.Count;

            InsertHeaders(calculation.Inputs, 0, XlRgbColor.rgbAliceBlue,
                BuildInputOutputHeader, BuildInputDescription, currentCell);

            // A calculation with no outputs still gets one "Output" header, placed in the column
            // right after the last input.
            if (calculation.Outputs.Count == 0)
            {
                InsertHeader("Output", "Default output for calculation", numberOfInputs,
                    XlRgbColor.rgbLightSteelBlue, currentCell);
                return;
            }

            InsertHeaders(calculation.Outputs, numberOfInputs,
                XlRgbColor.rgbLightSteelBlue, BuildInputOutputHeader, output => output.Description, currentCell);
        }

        private static void InsertHeaders<T>(IList<T> items, int columnOffset, XlRgbColor color,
            Func<T, string> headerFunc, Func<T, string> descriptionFunc, Range currentCell)
        {
            for (int i = 0; i < items.Count; i++)
            {
                InsertHeader(headerFunc(items[i]), descriptionFunc(items[i]), i + columnOffset, color, currentCell);
            }
        }

        private static void InsertHeader(string header, string description,
            int columnOffset, XlRgbColor color, Range currentCell)
        {
            Range headerRange = currentCell.get_Offset(0, columnOffset);
            Range descriptionRange = currentCell.get_Offset(1, columnOffset);

            headerRange.Value = header;
            descriptionRange.Value = description;

            // set background and bold
            headerRange.Interior.Color = descriptionRange.Interior.Color = color;
            headerRange.Font.Bold = true;
        }

        private static string BuildInputOutputHeader(Param param)
        {
            StringBuilder headerText = new StringBuilder();
            headerText.Append(param.Name);
            // Units are left out when empty or "-". For example, Name "Length" with Units "mm"
            // gives "Length (mm)".
            if (!string.IsNullOrEmpty(param.Units) && !string.Equals(param.Units, "-"))
            {
                headerText.Append(" (" + param.Units + ")");
            }

            return headerText.ToString();
        }

        private static string BuildInputDescription(Input input)
        {
            StringBuilder descriptionText = new StringBuilder();

            // Produces "[Optional] (type) description", with the prefix only for optional inputs
            // and the type text coming from TypeHelpers.
            if (input.IsOptional)
            {
                descriptionText.Append("[Optional] ");
            }

            descriptionText.Append("(" + TypeHelpers.TranslateTypeToUserFriendly(input) + ") ");
            descriptionText.Append(input.Description);

            return descriptionText.ToString();
        }
    }
}
