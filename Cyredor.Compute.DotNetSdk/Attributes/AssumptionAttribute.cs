using System;
namespace Cyredor.Compute.DotNetSdk.Attributes
{
    /// <summary>
    /// States assumptions that you have made in your calculation. A method can have multiple instances of this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class AssumptionAttribute : Attribute
    {
        private string assumption;

        /// <summary>
        /// States assumptions that you have made in your calculation.
        /// </summary>
        public AssumptionAttribute() { }

        /// <summary>
        /// States assumptions that you have made in your calculation. A method can have multiple instances of this attribute.
        /// </summary>
        /// <param name="assumption">
        ///  The assumption that you have made in your calculation.
        /// </param>
        public AssumptionAttribute(string assumption)
        {
            // The value is stored as given. It may be null or empty.
            this.assumption = assumption;
        }

        /// <summary>
        /// The assumption that you have made in your calculation.
        /// </summary>
        public virtual string Assumptions
        {
            // This is null when the parameterless constructor was used.
            get { return assumption; }
        }
    }
}
