/*
 * Defines three fixed Excel arguments, an error cell, an output selector and a file path, each
 * with a long and a short name. ACInputs builds them from a Calc and puts the calc's output names
 * into the output argument's description through JoinOutputs. ToggleShortName switches every input
 * between its two names at once. ToListExcelArgumentAttribute then turns them into ExcelDna
 * argument attributes that accept cell references.
 */
using Cyredor.Compute.Excel.Extensions;
using Cyredor.Compute.Models;
using ExcelDna.Integration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Cyredor.Compute.Excel.Models
{
    public class ACInput
    {
        public bool UseShortName;
        public string ShortName;
        public string LongName;
        public string Description;

        /// <summary>
        /// Name follows UseShortName, which starts false, so the long name is used until toggled.
        /// </summary>
        public string Name => UseShortName ? ShortName : LongName;

        public ACInput(string shortName, string longName, string description)
        {
            ShortName = shortName;
            LongName = longName;
            Description = description;
        }

        public override string ToString()
        {
            return Name;
        }

        public ExcelArgumentAttribute ToExcelArgumentAttribute()
        {
            return new ExcelArgumentAttribute()
            {
                Name = Name,
                Description = Description,
                AllowReference = true
            };
        }
    }

    public class ACInputs
    {
        /// <summary>
        /// Tracks the current choice so ToggleShortName can flip it and copy it to each input.
        /// </summary>
        bool UseShortName;

        public List<ACInput> Inputs;
        /// <summary>
        /// InputsLeft subtracts the inputs held here from this cap, e.g. 100 - 3 = 97 right after
        /// construction.
        /// </summary>
        public readonly int MaxExcelInputs = 100;


        public ACInputs(Calc calc)
        {
            Inputs = new List<ACInput>();


            var ewrLongName = "EWR cell (Optional)";
            var ewrShortName = "EWR";
            var ewrLongDescription = "Cell where to output Errors, Warnings and Remarks Eg: 'A1'.";
            Inputs.Add(new ACInput(ewrShortName, ewrLongName, ewrLongDescription));

            var resultLongName = "Output (Optional)";
            var resultShortName = "Output";
            StringBuilder resultLongDescription = new StringBuilder("Name of the result to output");
            // With no known outputs the description falls back to a hint about naming; otherwise
            // it lists each output, one per line.
            if (calc.Outputs == null || !calc.Outputs.Any())
            {
                resultLongDescription.Append(" (to use when a calculation returns multiple results, (check for correct name on the WebUI JSON output) Eg: 'T_db'.");
            } else
            {
                resultLongDescription.AppendLine(". Options are:");
                resultLongDescription.AppendLine(calc.JoinOutputs());
            }
            resultLongDescription.Append("Alternatively if set to 'report', outputs the full calc report, enter 'report_HTML' for the HTML version of the report, or 'JSON' for the API response details.");
            
            Inputs.Add(new ACInput(resultShortName, resultLongName, resultLongDescription.ToString()));

            var fileLongName = "File path (Optional)";
            var fileShortName = "Path";
            var fileLongDescription = "Full path (directory + filename) where a file can be saved. Required for use with the 'report_HTML', 'JSON', or file output options.";
            Inputs.Add(new ACInput(fileShortName, fileLongName, fileLongDescription));
        }

        public bool ToggleShortName()
        {
            UseShortName = !UseShortName;

            foreach (var i in Inputs)
            {
                i.UseShortName = UseShortName;
            }
            return UseShortName;
        }

        /// <summary>
        /// Joins the current names with commas, e.g. 'EWR,Output,Path' after one toggle.
        /// </summary>
        public override string ToString()
        {
            return string.Join(",", Inputs);
        }

        public List<ExcelArgumentAttribute> ToListExcelArgumentAttribute()
        {
            return Inputs.Select(i => i.ToExcelArgumentAttribute()).ToList();
        }

        public int InputsLeft()
        {
            return MaxExcelInputs - Inputs.Count;
        }

    }
}
