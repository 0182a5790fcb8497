using System.IO;

namespace Cyredor.Compute.DotNetSdk.FileIO.Interfaces
{
    /// <summary>
    /// A base interface to store files to be used in Cyredor.Compute. Retrieve the file from the calculation using <see cref="GetStream"/>
    /// </summary>
    public interface IBaseComputeFile
    {
        /// <summary>
        /// Store the file in this input or output. 
        /// </summary>
        void AddData(byte[] bytes);

        /// <summary>
        /// Optional name to give your file. If not set explicitly, the portal will assign the file name of the parameter. E.g. foo(IFile barFile) would be barFile.
        /// </summary>
        void SetName(string name);

        /// <summary>
        /// Retreive a <see cref="Stream"/> to be used to open your file. This is your method to retreive the file from the calculation.
        /// </summary>
        Stream GetStream();

        /// <summary>
        /// Gives the filename of the object. Filename contains the extension.
        /// </summary>
        string GetFileName();
    }
}
