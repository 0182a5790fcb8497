/*
 * Stateless helpers shared by the worksheet functions: reading optional or pending arguments,
 * turning results into cell values, validating cells bound for JSON, and building names and column
 * letters. They inspect only the ExcelDna marker values passed in (ExcelMissing, ExcelEmpty,
 * ExcelError).
 */
using ExcelDna.Integration;
using System;
using System.Linq;
using Newtonsoft.Json;
using Cyredor.Compute.Models;
using Excel = Microsoft.Office.Interop.Excel;
using System.Text;

namespace Cyredor.Compute.Excel{
    public static class Helpers
    {
        /// <summary>
        /// Only an omitted argument gives (false, default); a T gives (true, value); anything else,
        /// such as an empty-cell reference or a number when T is string, throws.
        /// </summary>
        public static (bool, T) ParseOptional<T>(object input)
        {
            if (input is ExcelMissing)
            {
                return (false, default(T));
            }
            else if (input is T)
            {
                var value = (T)input;
                return (true, value);
            }
            else
            {
                throw new ArgumentException("Input path is not text");
            }
        }

        public static Boolean ReadyToGo(object input)
        {
            // Only the 'getting data' error means not ready; other errors still count as ready.
            if (input is ExcelError && (ExcelError)input == ExcelError.ExcelErrorGettingData)
            {
                // Not ready yet
                return false;
            }
            else
            {
                return true;
            }
        }

        public static object ParseResult(object result)
        {
            // A null value stays null, so its cell is left empty.
            if (result == null) return null;
            var baseType = result.GetType();
            // Value types and strings go into a cell as they are; other objects become JSON text,
            // so a parsed list of 1 and 2 returns "[1,2]".
            if (baseType.IsValueType || baseType == typeof(string))
            {
                return result;
            }
            else
            {
                return JsonConvert.SerializeObject(result);
            }
        }

        public static void CheckJsonCell(object item, bool throwOnMissing = true)
        {
            // Errors are checked before throwOnMissing, so they throw even when missing and empty
            // cells are tolerated.
            if (item is ExcelError && (ExcelError)item == ExcelError.ExcelErrorGettingData)
            {
                throw new Exceptions.GettingDataException();
            }
            else if (item is ExcelError)
            {
                throw new ArgumentException("Error: An input item was in error");
            }
            if (throwOnMissing)
            {
                if (item is ExcelMissing)
                {
                    throw new ArgumentException($"Error: An input item was missing");
                }
                else if (item is ExcelEmpty)
                {
                    throw new ArgumentException($"Error: An input item was empty");
                }
            }
        }

        public static string ConstructCalculationName(Calc calc)
        {
            // Api "x_y_run" with Fullname "Pkg.Outer+Inner" gives "Pkg.Outer.Inner_run"; an Api
            // with no underscore is used whole.
            string lastComponentOfApi = calc.Api.Split('_').Last();
            string baseName = calc.Fullname.Replace('+', '.');
            return $"{baseName}_{lastComponentOfApi}";
        }

        public static string ColumnNumberToLetter(int columnNumber)
        {
            StringBuilder columnName = new StringBuilder();

            // Zero-based column numbers map to letters like A = 0, B = 1, ..., Z = 25, AA = 26, AB = 27 etc.
            // This is essentially converting to n in base26
            // It comes from:
            // https://stackoverflow.com/questions/181596/how-to-convert-a-column-number-e-g-127-into-an-excel-column-e-g-aa
            while (columnNumber >= 0)
            {
                // For 27: remainder 1 gives 'B', then 27/26-1 = 0 gives 'A' in front, then 0/26-1
                // = -1 ends the loop, so "AB". A negative input returns an empty string.
                int remainder = columnNumber % 26;
                columnName.Insert(0, (char)(65 + remainder));
                columnNumber = (columnNumber / 26) - 1;
            }

            // Return the Excel column name
            return columnName.ToString();
        }
    }
}
