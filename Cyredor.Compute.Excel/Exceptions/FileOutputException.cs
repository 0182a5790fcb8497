/*
 * Exception type with the three usual constructors, passing message and inner exception straight
 * to Exception; without a modifier it is internal to this assembly.
 */
using System;

namespace Cyredor.Compute.Excel.Exceptions
{
    class FileOutputException : Exception
    {
        public FileOutputException() : base()
        {

        }

        public FileOutputException(string message) : base(message)
        {
        }

        public FileOutputException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
