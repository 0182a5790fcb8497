/*
 * Builds the list of output names shown in an Excel argument description: non-file outputs first
 * as '- name', then file outputs as '- file_name', one per line.
 */
using Cyredor.Compute.Models;
using System;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Text;
using Cyredor.Compute.Excel.Exceptions;
using ExcelDna.Integration;

namespace Cyredor.Compute.Excel.Extensions
{
    public static class CalcExtensions
    {
        public static string JoinOutputs(this Calc calc)
        {
            var resultOptions = new StringBuilder();
            int i = 0;

            foreach (var output in calc.Outputs.Where(o => !o.CheckFile()))
            {
                resultOptions.AddComputeOutputString("- " + output.Name, calc.Outputs.Count, i);
                i++;
            }
            foreach (var output in calc.Outputs.Where(o => o.CheckFile()))
            {
                resultOptions.AddComputeOutputString("- file_" + output.Name, calc.Outputs.Count, i);
                i++;
            }
            return resultOptions.ToString();
        }

        /// <summary>
        /// Adds a line break after every item except the one at index count - 1, so the text has no
        /// trailing newline; e.g. outputs A, B and file C give '- A', '- B', '- file_C' on three
        /// lines, and both loops together reach that last index.
        /// </summary>
        static void AddComputeOutputString(this StringBuilder stringBuilder, string text, int count, int index)
        {
            if (index == count - 1)
            {
                stringBuilder.Append(text);
            }
            else
            {
                stringBuilder.AppendLine(text);
            }
        }
    }
}
