/*
 * Public exception type offering only a parameterless constructor.
 */
using System;

namespace Cyredor.Compute.Excel.Exceptions
{
    public class GettingDataException : Exception
    {
        public GettingDataException() : base()
        {
            
        }
    }
}
