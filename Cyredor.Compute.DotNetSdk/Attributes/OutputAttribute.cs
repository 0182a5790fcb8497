using System;

namespace Cyredor.Compute.DotNetSdk.Attributes
{
    /// <summary>
    /// Adds your the properties of your output parameters to them. A method can have multiple instances of this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Field | AttributeTargets.Method, AllowMultiple = true)]
    public class OutputAttribute : ParamAttribute
    {
        ///<summary> The <see cref="System.Type"/> of the output, e.g. typeof(<see cref="double"/>), typeof(<see cref="long"/>)</summary>
        public Type Type;

        /// <summary>
        /// Adds your the properties of your output parameters to them. A method can have multiple instances of this attribute.
        /// </summary>
        public OutputAttribute()
        {
        }
        /// <summary>
        /// Adds your the properties of your output parameters to them. A method can have multiple instances of this attribute.
        /// </summary>
        /// <param name="name">The name of the output. This will be shown to user in the porta.</param>
        /// <param name="description">The description of the output.</param>
        /// <param name="units">The units of the output.</param>
        /// <param name="LaTeX">The LaTeX parameter with which to render the output in the report. Enclosing delimeters should not be included in the string. e.g. $$ or \ [ \ ] </param>
        public OutputAttribute(string name, string description, string units, string LaTeX) : base(name, description, units, LaTeX)
        {
        }
        /// <summary>
        /// Adds your the properties of your output parameters to them. A method can have multiple instances of this attribute.
        /// </summary>
        /// <param name="name">The name of the output. This will be shown to user in the porta.</param>
        /// <param name="description">The description of the output.</param>
        /// <param name="units">The units of the output.</param>
        /// <param name="LaTeX">The LaTeX parameter with which to render the output in the report. Enclosing delimeters should not be included in the string. e.g. $$ or \ [ \ ] </param>
        /// <param name="type">The <see cref="Type"/> of the output, e.g. typeof(<see cref="double"/>), typeof(<see cref="long"/>)</param>
        public OutputAttribute(string name, string description, string units, string LaTeX, Type type) : base(name, description, units, LaTeX)
        {
            // Without this overload, Type stays null.
            Type = type;
        }
    }
}
