using Cyredor.Compute.DotNetSdk.FileIO.Interfaces;
using System;
using Cyredor.Compute.DotNetSdk.FileIO;
using Cyredor.Compute.DotNetSdk.FileIO.Internal;

namespace Cyredor.Compute.DotNetSdk
{
    /// <summary>
    /// Stores additional file results from an Cyredor.Compute solve.
    /// </summary>
    public class DrameZoResultFileItem
    {
        /// <summary>
        /// The name of the file. Must contain the extension. The filename is required to end with a positive number of alphanumeric/non-quote/non space characters followed by a "." followed by a 1-10 character alphanumeric extension.
        /// </summary>
        public virtual string FileName { get; set; }
        /// <summary>
        /// Store the file in a format that can be converted to a stream.
        /// Please see <see cref="ComputeFile"/> and <see cref="FileIO.Interfaces.IComputeFile"/> for more details.
        /// </summary>
        public virtual IBaseComputeFile FileData { get; set; }
        /// <summary>
        /// The download link of the compute file.
        /// </summary>
        public virtual Uri FileLink { get; set; }
        /// <summary>
        /// The type of file. e.g. .txt, .pdf, .dxf
        /// </summary>
        public virtual string FileType { get; set; }
        /// <summary>
        /// A description of the file.
        /// </summary>
        public virtual string Description { get; set; }

        /// <summary>
        /// Not for public consumption. Only to be used by convoy to map from Azure SaS link to Cyredor.Compute download link
        /// </summary>
        public DrameZoResultFileItem(){ }

        /// <summary>
        /// Builds this object from a transferred file item and its download link.
        /// </summary>
        /// <param name="fileItemTransfer">The transferred file item.</param>
        /// <param name="fileLink">The download link of the file.</param>
        public DrameZoResultFileItem(DrameZoResultFileItemTransfer fileItemTransfer, Uri fileLink)
        {
            // FileData is left unset because a transfer item carries only metadata, so the file
            // content must be fetched through FileLink.
            FileName = fileItemTransfer.FileName;
            // The link is taken from the argument rather than from the transfer's SasLink, so the
            // download link can differ from the storage link.
            FileLink = fileLink;
            FileType = fileItemTransfer.FileType;
            Description = fileItemTransfer.Description;
        }
    }
}
