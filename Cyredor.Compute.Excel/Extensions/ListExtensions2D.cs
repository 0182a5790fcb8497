using System;
using System.Collections.Generic;
using ExcelDna.Registration;

namespace Cyredor.Compute.Excel.Extensions
{
    /// <summary>
    /// Class that defines 2D arrays of objects along with extension methods relating to ExcelDna
    /// </summary>
    public static class ListExtensions2D
    {

        /// <summary>
        /// Converts a 1D object array to a 2D array. A copy of <paramref>MapArrayFunctionRegistration.ToArray2D</paramref>
        /// within the ExcelDna namespace. Implemented as a new method for use related to Compute
        /// </summary>
        /// <typeparam name="T">Type of data to output</typeparam>
        /// <param name="input">List of data to convert</param>
        /// <param name="asColumns">Determines output of 2D array</param>
        /// <param name="itemConverter">Given object to Excel recognised format (string, double, int, bool)</param>
        public static object[,] ToDrameZoArray2D<T>(this IEnumerable<T> input, bool asColumns, Func<object, object> itemConverter = null)
        {
            // Maps the bool onto ExcelDna's orientation enum so callers do not depend on that
            // type.
            MapArrayFunctionRegistration.Orientation copy = asColumns ? MapArrayFunctionRegistration.Orientation.AsColumns : MapArrayFunctionRegistration.Orientation.AsRows;
            // Conversion itself is left to the ExcelDna extension; itemConverter may be null.
            return input.ToArray2D(copy, itemConverter);
        }
    }
}
