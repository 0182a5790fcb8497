using System;
using System.Text.RegularExpressions;

namespace Cyredor.Compute.DotNetSdk.FileIO.Internal
{
    /// <summary>
    /// Not for public use. 
    /// </summary>
    public class FileParam
    {
        /// <summary>
        /// Not for public use.
        /// </summary>
        public string FileName;
        /// <summary>
        /// Not for public use.
        /// </summary>
        public string Folder;
        /// <summary>
        /// Not for public use.
        /// </summary>
        public string FileType;
        /// <summary>
        /// Group 1 is the last dot and the letters and digits after it. For "report.v2.pdf" the
        /// group is ".pdf", "a.PDF" gives ".PDF", "a.mp3" gives ".mp3", "a." gives "." and a name
        /// without a dot an empty type.
        /// </summary>
        private readonly string FileTypeRegex = "^.*?(\\.[A-Za-z0-9]*)?$";

        /// <summary>
        /// Not for public use.
        /// </summary>
        public FileParam(string fileName, string folder)
        {
            if(string.IsNullOrEmpty(fileName))
            {
                // The message is passed as the parameter name, because this overload of
                // ArgumentNullException takes only a paramName.
                throw new ArgumentNullException("Parameter fileName must contain a value");
            }
            if (string.IsNullOrEmpty(folder))
            {
                throw new ArgumentNullException("Parameter folder must contain a value");
            }
            FileName = fileName;
            FileType = FindFileType(fileName);
            Folder = folder;
        }
        private string FindFileType(string fileName)
        {
            var regex = Regex.Match(fileName, FileTypeRegex);
            if(!regex.Success)
            {
                throw new Exception("Could not find file type in fileName");
            }
            return regex.Groups[1].Value;
        }
    }
}
