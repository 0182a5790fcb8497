/*
 * Holds a single static, mutable map from integer ids to Calc records, reachable process-wide.
 */
using ExcelDna.Integration;
using System.Collections.Generic;
using Cyredor.Compute.Models;

namespace Cyredor.Compute.Excel
{
    public static class Lookup
    {
        // shared dictionary
        public static Dictionary<int, Calc> idToCalcs = new Dictionary<int, Calc>();
    }
}
