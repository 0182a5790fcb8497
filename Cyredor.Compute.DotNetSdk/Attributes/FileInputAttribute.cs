using System;
using Cyredor.Compute.DotNetSdk.FileIO;

namespace Cyredor.Compute.DotNetSdk.Attributes
{
    /// <summary>
    /// Adds your the properties of your file input parameters to them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class FileInputAttribute : InputAttribute
    {
        /// <summary>
        /// File types that the calculation will accept. These must be lower case and each file type must first contain a ".". E.g. ".txt", ".pdf", ".dxf"
        /// </summary>
        public string[] FileTypes;
        /// <summary>
        /// Adds your the properties of your file input parameters to them.
        /// </summary>
        public FileInputAttribute()
        {
        }

        /// <summary>
        /// Adds your the properties of your input parameters to them.
        /// </summary>
        /// <param name="name">The name of the input. This will be shown to user in the portal.</param>
        /// <param name="description">The description of the input.</param>
        /// <param name="LaTeX">The LaTeX parameter with which to render the input in the report. Enclosing delimeters should not be included in the string. e.g. $$ or \ [ \ ]</param>
        /// <param name="fileTypes">File types that the calculation will accept. These must be lower case and each file type must first contain a ".". E.g. ".txt", ".pdf", ".dxf"</param>
        /// <param name="inputGroup">Name of the input group the input variable is in.</param>
        public FileInputAttribute(string name, string description, string LaTeX, string[] fileTypes, string inputGroup = null) : base(name, description, "", LaTeX, inputGroup)
        {
            // The lower case and leading dot rules are not enforced here. The array is stored as
            // given and may be null.
            FileTypes = fileTypes;
        }
    }
}
