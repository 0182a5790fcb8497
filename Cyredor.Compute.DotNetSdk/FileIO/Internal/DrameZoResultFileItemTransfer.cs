namespace Cyredor.Compute.DotNetSdk.FileIO.Internal
{
    /// <summary>
    /// A class used to map from <see cref="DrameZoResultFileItem"/> to a type that is required by the backend of Cyredor.Compute
    /// </summary>
    public class DrameZoResultFileItemTransfer
    {
        /// <summary>
        /// The name of the file, including extension.
        /// </summary>
        public virtual string FileName { get; set; }
        /// <summary>
        /// The storage parameters of the file.
        /// </summary>
        public virtual FileParam FileParams { get; set; }
        /// <summary>
        /// The SaS link of the stored file.
        /// </summary>
        public virtual string SasLink { get; set; }
        /// <summary>
        /// The type of file. e.g. .txt, .pdf, .dxf
        /// </summary>
        public virtual string FileType { get; set; }
        /// <summary>
        /// A description of the file.
        /// </summary>
        public virtual string Description { get; set; }

        /// <summary>
        /// Not for public use. Only used by the backend. Used to map from <see cref="DrameZoResultFileItem"/> to an Azure supported type.
        /// </summary>
        public DrameZoResultFileItemTransfer() { }

        /// <summary>
        /// Not for public use. Only used by the backend. Used to map from <see cref="DrameZoResultFileItem"/> to an Azure supported type.
        /// </summary>
        /// <param name="drameZoResultFileItem">The file item to map from.</param>
        /// <param name="fileParams">The storage parameters of the file.</param>
        public DrameZoResultFileItemTransfer(DrameZoResultFileItem drameZoResultFileItem, FileParam fileParams)
        {
            // FileParams is not derived from the item and is supplied separately, and SasLink is
            // left unset.
            FileName = drameZoResultFileItem.FileName;
            FileType = drameZoResultFileItem.FileType;
            Description = drameZoResultFileItem.Description;
            FileParams = fileParams;
        }
    }
}
