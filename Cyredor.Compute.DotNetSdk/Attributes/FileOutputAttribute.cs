using System;

namespace Cyredor.Compute.DotNetSdk.Attributes
{
    /// <summary>
    /// Adds your the properties of your file output parameters to them. A method can have multiple instances of this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Field | AttributeTargets.Method, AllowMultiple = true)]
    public class FileOutputAttribute : OutputAttribute
    {
        /// <summary>
        /// The type of file. e.g. .txt, .pdf, .dxf
        /// </summary>
        public string FileType;

        /// <summary>
        /// Adds your the properties of your file output parameters to them. A method can have multiple instances of this attribute.
        /// </summary>
        public FileOutputAttribute()
        {
        }

        /// <summary>
        /// Adds your the properties of your output parameters to them. A method can have multiple instances of this attribute.
        /// </summary>
        /// <param name="name">The name of the output. This will be shown to user in the porta.</param>
        /// <param name="description">The description of the output.</param>
        /// <param name="LaTeX">The LaTeX parameter with which to render the output in the report. Enclosing delimeters should not be included in the string. e.g. $$ or \ [ \ ] </param>
        /// <param name="fileType">The type of file. e.g. .txt, .pdf, .dxf</param>
        public FileOutputAttribute(string name, string description, string LaTeX, string fileType) : base(name, description, "", LaTeX)
        {
            // Units are always passed as an empty string, because a file output has no units.
            FileType = fileType;
        }
    }
}
