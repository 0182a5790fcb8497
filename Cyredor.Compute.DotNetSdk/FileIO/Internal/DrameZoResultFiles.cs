using System.Collections.Generic;

namespace Cyredor.Compute.DotNetSdk.FileIO.Internal
{
    /// <summary>
    /// Not for public use. Only used internally by the backend of your Cyredor.Compute calculation. This class is a wrapper around <see cref="DrameZoResult"/> that allows the instatiation of file outputs.
    /// </summary>
    public class DrameZoResultFiles : DrameZoResult
    {
        /// <summary>
        /// Not for public use. 
        /// </summary>
        public List<DrameZoResultFileItemTransfer> FileItemTransfers { get; set; } = new List<DrameZoResultFileItemTransfer>();

        /// <summary>
        /// Not for public use.
        /// </summary>
        public DrameZoResultFiles() { }

        /// <summary>
        /// Not for public use.
        /// </summary>
        public DrameZoResultFiles(DrameZoResult drameZoResult)
        {
            // The result values are shared by reference with the source, and FileItemTransfers
            // keeps its initialiser as an empty list.
            Remarks = drameZoResult.Remarks;
            Warnings = drameZoResult.Warnings;
            Errors = drameZoResult.Errors;
            DrameZoReport_HTML = drameZoResult.DrameZoReport_HTML;
            DrameZoReport = drameZoResult.DrameZoReport;
            DrameZoResultItems = drameZoResult.DrameZoResultItems;
        }

        /// <summary>
        /// Not for public use.
        /// </summary>
        public DrameZoResultFiles(DrameZoResult drameZoResult, List<DrameZoResultFileItemTransfer> fileItemTransfers)
        {
            // A null fileItemTransfers argument replaces the empty default list with null.
            Remarks = drameZoResult.Remarks;
            Warnings = drameZoResult.Warnings;
            Errors = drameZoResult.Errors;
            DrameZoReport_HTML = drameZoResult.DrameZoReport_HTML;
            DrameZoReport = drameZoResult.DrameZoReport;
            DrameZoResultItems = drameZoResult.DrameZoResultItems;
            FileItemTransfers = fileItemTransfers;
        }
    }
}
