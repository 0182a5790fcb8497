using System;

namespace Cyredor.Compute.DotNetSdk.Attributes
{
    /// <summary>
    /// Adds your the properties of your input parameters to them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class InputAttribute : ParamAttribute
    {
        /// <summary>
        /// Name of the input group the input variable is in.
        /// </summary>
        public string InputGroup;
        /// <summary>
        /// Adds your the properties of your input parameters to them.
        /// </summary>
        public InputAttribute()
        {
        }
        /// <summary>
        /// Adds your the properties of your input parameters to them.
        /// </summary>
        /// <param name="name">The name of the input. This will be shown to user in the portal.</param>
        /// <param name="description">The description of the input.</param>
        /// <param name="units">The units of the input.</param>
        /// <param name="LaTeX">The LaTeX parameter with which to render the input in the report. Enclosing delimeters should not be included in the string. e.g. $$ or \ [ \ ]</param>
        /// <param name="inputGroup">Name of the input group the input variable is in.</param>
        public InputAttribute(string name, string description, string units, string LaTeX, string inputGroup = null) : base(name, description, units, LaTeX)
        {
            // A null group means the input belongs to no group.
            InputGroup = inputGroup;
        }
    }
}
