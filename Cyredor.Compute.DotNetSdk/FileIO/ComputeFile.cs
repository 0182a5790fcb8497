using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Cyredor.Compute.DotNetSdk.FileIO.Interfaces;

namespace Cyredor.Compute.DotNetSdk.FileIO
{
    /// <summary>
    /// A container to store files to be passed into and out of an Cyredor.Compute calculation.
    /// </summary>
    public class ComputeFile : IComputeFile
    {
        private byte[] File;
        private string FileName;

        /// <summary>
        /// Creates an empty <see cref="ComputeFile"/>, it is recommended to use <see cref="AddData"/> and <see cref="SetName"/> for this to be useful
        /// </summary>
        public ComputeFile()
        {
        }

        /// <summary>
        /// Pass in a byte array and filename to create a <see cref="ComputeFile"/>
        /// </summary>
        /// <param name="file">The file as a binary.</param>
        /// <param name="fileName">The name of the file, including extension.</param>
        public ComputeFile(byte[] file, string fileName)
        {
            // The array is held by reference, so later changes to the caller's array show up in
            // this file.
            File = file;
            FileName = fileName;
        }

        /// <summary>
        /// Pass in a stream and file name to create a <see cref="ComputeFile"/>
        /// </summary>
        /// <param name="file">The file as a stream.</param>
        /// <param name="fileName">The name of the file, including extension.</param>
        public ComputeFile(Stream file, string fileName)
        {
            // The stream is copied from its current position to its end, so a stream that has
            // already been read yields only the remainder. The caller keeps ownership of the
            // stream, which is not disposed here.
            FileName = fileName;
            using (var ms = new MemoryStream())
            {
                file.CopyTo(ms);
                File = ms.ToArray();
            }
        }

        /// <summary>
        /// Pass in a StreamReader and file name to create a <see cref="ComputeFile"/>
        /// </summary>
        /// <param name="file">The file as a StreamReader.</param>
        /// <param name="fileName">The name of the file, including extension.</param>
        public ComputeFile(StreamReader file, string fileName)
        {
            FileName = fileName;
            using (var ms = new MemoryStream())
            {
                // Characters already buffered by the reader are skipped, because the copy reads
                // the underlying stream directly.
                file.BaseStream.CopyTo(ms);
                File = ms.ToArray();
            }
        }

        /// <summary>
        /// Pass in an <see cref="IBaseComputeFile"/> and file name to create a <see cref="ComputeFile"/>
        /// </summary>
        /// <param name="baseComputeFile">The file as an <see cref="IBaseComputeFile"/>.</param>
        /// <param name="fileName">The name of the file, including extension.</param>
        public ComputeFile(IBaseComputeFile baseComputeFile, string fileName)
        {
            FileName = fileName;
            using (var ms = new MemoryStream())
            {
                // The stream returned by GetStream is not disposed here.
                baseComputeFile.GetStream().CopyTo(ms);
                File = ms.ToArray();
            }
        }

        /// <summary>
        /// If this file is created as a result of your calculation, this is the only useful method of getting the file name.
        /// This is required to name the Azure File.
        /// </summary>
        public string GetFileName()
        {
            return FileName;
        }

        /// <summary>
        /// Adds a byte array to a <see cref="ComputeFile"/> created with the empty constructor.
        /// </summary>
        public void AddData(byte[] bytes)
        {
            File = bytes;
        }

        /// <summary>
        /// Sets the file name of this <see cref="ComputeFile"/>. Used with an empty constructor. Required to name the file in Azure Blob Storage.
        /// </summary>
        public void SetName(string name)
        {
            FileName = name;
        }

        /// <summary>
        /// Gives a <see cref="Stream"/> of your <see cref="IBaseComputeFile"/> object.
        /// </summary>
        public Stream GetStream()
        {
            // Every call returns a new stream over the same byte array, so readers never share a
            // position.
            return this.GetMemoryStream();
        }

        /// <summary>
        /// Gives a collection of strings relating to each line of your file.
        /// </summary>
        public IEnumerable<string> GetLines()
        {
            // An empty file gives an empty sequence.
            StreamReader sr = GetStreamReader();
            var line = sr.ReadLine();
            if (line == null) yield break;
            yield return line;
            while (line != null)
            {
                line = sr.ReadLine();
                if (line != null)
                {
                    yield return line;
                }
            }
            // The reader is closed only when enumeration runs to the end. If the caller stops
            // early, the reader is left open.
            sr.Close();
        }

        /// <summary>
        /// Gives you a <see cref="StreamReader"/> of your <see cref="IBaseComputeFile"/> object.
        /// </summary>
        public StreamReader GetStreamReader()
        {
            // The text is decoded with the platform default encoding, unless the content begins
            // with a byte order mark.
            return new StreamReader(this.GetMemoryStream(), Encoding.Default);
        }

        /// <summary>
        /// Gives you the file as an array of bytes.
        /// </summary>
        public byte[] GetBytes()
        {
            return File;
        }

        /// <summary>
        /// Gives you a <see cref="MemoryStream"/> <c>usingstatement</c> of your <see cref="IBaseComputeFile"/> object.
        /// </summary>
        public MemoryStream GetMemoryStream()
        {
            // This throws ArgumentNullException when no data has been set, for example after the
            // empty constructor with no call to AddData.
            return new MemoryStream(File);
        }
    }
}
