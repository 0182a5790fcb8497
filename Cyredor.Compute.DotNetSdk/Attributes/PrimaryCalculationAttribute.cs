using System;

namespace Cyredor.Compute.DotNetSdk.Attributes
{
    /// <summary>
    /// Only used on calculations that contain multiple methods.
    /// Shows the primary calculation when a calculation has multiple methods in one <c>.dll</c>. Otherwise, the calculation with the largest number of parameters 
    /// will be put at the front of the list.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class PrimaryCalculationAttribute : Attribute
    {
        /// <summary>
        /// Shows the primary calculation when a calculation has multiple methods in one <c>.dll</c>. Otherwise, the calculation with the largest number of parameters 
        /// will be put at the front of the list.
        /// </summary>
        public PrimaryCalculationAttribute() { }
    }
}
