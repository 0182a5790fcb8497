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
        /// The lazy ".*" means group 1 starts at the last dot. For "report.v2.pdf" the group is
        /// ".pdf". Only lower case letters are matched, so "a.PDF" or "a.mp3" fails to match, while
        /// "a." matches with a type of ".".
        /// </summary>
        private readonly string FileTypeRegex = "^.*(\\.[a-z]*)$";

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
            // This throws when the name has no dot followed only by lower case letters at its end.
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
