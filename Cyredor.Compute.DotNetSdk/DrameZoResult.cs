using Cyredor.Compute.DotNetSdk.FileIO.Internal;
using System.Collections.Generic;

namespace Cyredor.Compute.DotNetSdk
{
    /// <summary>
    ///     Cyredor.Compute results class. 
    /// </summary>
    public class DrameZoResult
    {
        /// <summary>
        /// Outputs added from the Remark() method.
        /// </summary>
        public virtual List<string> Remarks { get; set; }
        /// <summary>
        /// Outputs added from the Warning() method.
        /// </summary>
        public virtual List<string> Warnings { get; set; }
        /// <summary>
        /// Outputs added from the Error() method.
        /// </summary>
        public virtual List<string> Errors { get; set; }
        /// <summary>
        /// HTML report. Replaces the odd new line and tab characters. The string output will match that of the string characters from the HTML report
        /// </summary>
        public virtual string DrameZoReport_HTML { get; set; }
        /// <summary>
        /// HTML report. No characters replaced. Sometimes the unreplaced characters can cause issues when rendering the HTML, this property should be used if this arises
        /// </summary>
        public virtual string DrameZoReport { get; set; }
        /// <summary>
        /// List of output value results. 
        /// </summary>
        public virtual List<DrameZoResultItem> DrameZoResultItems { get; set; }
        /// <summary>
        /// List of output file results. 
        /// </summary>
        public virtual List<DrameZoResultFileItem> DrameZoResultFileItems { get; set; }

        /// <summary>
        /// Creates an <see cref="DrameZoResult"/> for for returning the results of  
        /// on Cyredor.Compute calculations.
        /// </summary>
        public DrameZoResult() { }

        /// <summary>
        /// Creates an <see cref="DrameZoResult"/> for for returning the results of  
        /// on Cyredor.Compute calculations. This constructor is to be used when file outputs are present.
        /// </summary>
        /// <param name="drameZoResultFiles">Stores all additional files.</param>
        public DrameZoResult(DrameZoResultFiles drameZoResultFiles)
        {
            // The list references are shared with the source object, not copied, so adding a
            // remark here also adds it to the source's list.
            Remarks = drameZoResultFiles.Remarks;
            Warnings = drameZoResultFiles.Warnings;
            Errors = drameZoResultFiles.Errors;
            DrameZoReport_HTML = drameZoResultFiles.DrameZoReport_HTML;
            DrameZoReport = drameZoResultFiles.DrameZoReport;
            DrameZoResultItems = drameZoResultFiles.DrameZoResultItems;
            // File items are not mapped across; the list always starts empty so that callers can
            // append to it without a null check.
            DrameZoResultFileItems = new List<DrameZoResultFileItem>();
        }
    }
}
