namespace Cyredor.Compute.DotNetSdk.Attributes
{
    /// <summary>
    /// The parent type for the <see cref="InputAttribute"/> and <see cref="OutputAttribute"/>. 
    /// This allows for more flexiblity when working with methods.
    /// </summary>
    public class ParamAttribute : System.Attribute
    {
        /// <summary> The name of the parameter. </summary>
        public string Name;
        /// <summary> LaTeX expression for the parameter. Used to render the parameter in the report. Must not contain delimiters. E.g. $$ or \[ \] </summary>
        public string LaTeX;
        /// <summary> Description of the parameter. </summary>
        public string Description;
        /// <summary> Units of the parameter. </summary>
        public string Units;
        /// <summary>
        /// <para> Default constructor. </para> 
        /// </summary>
        public ParamAttribute() { }
        /// <summary>
        /// <para> Constructor for parameter decoration attributes. Which contains all of the attributes required to describe the parameter in the portal and to render it in the report. </para>
        /// </summary>
        /// <param name="name"> 
        ///Name of the parameter. Will be shown to user in the portal. 
        /// </param>
        /// <param name="description"> 
        ///Description of the parameter. Will be shown to user in the portal. 
        /// </param>
        /// <param name="units"> 
        ///Units of the parameter. Will be shown to user in the portal. 
        /// </param>
        /// <param name="LaTeX"> 
        /// LaTeX expression to render the parameter in the pdf report. Must not contain delimiters. E.g. $$ or \[ \]
        /// </param>
        public ParamAttribute(string name, string description, string units, string LaTeX)
        {
            // Values are stored as given, so nothing is checked for LaTeX delimiters.
            Name = name;
            Description = description;
            Units = units;
            this.LaTeX = LaTeX;
        }
    }
}
