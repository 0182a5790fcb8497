using System.Collections.Generic;
using System.IO;

namespace Cyredor.Compute.DotNetSdk.FileIO.Interfaces
{
    /// <summary>
    /// A file input/output to be used in an <c>drameZo</c> calculation. Extension of <see cref="IBaseComputeFile"/>.
    /// </summary>
    public interface IComputeFile : IBaseComputeFile
    {
        /// <summary>
        /// Gives you the file as an array of bytes.
        /// </summary>
        byte[] GetBytes();

        /// <summary>
        /// Gives you a <see cref="MemoryStream"/> <c>usingstatement</c> of your <see cref="IBaseComputeFile"/> object.
        /// </summary>
        MemoryStream GetMemoryStream();

        /// <summary>
        /// Gives a collection of strings relating to each line of your <see cref="IBaseComputeFile"/> object.
        /// </summary>
        IEnumerable<string> GetLines();

        /// <summary>
        /// Gives you a <see cref="StreamReader"/> usingstatement of your <see cref="IBaseComputeFile"/> object.
        /// </summary>
        StreamReader GetStreamReader();
    }
}
