using System;

namespace Cyredor.Compute.DotNetSdk.Attributes
{
    /// <summary>
    /// Adds additional information links to the portal. A method can have multiple instances of this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class AdditionalInformationLinkAttribute : Attribute
    {
        private string _link;
        /// <summary>
        /// Allows addition of additional information link on your calculation.
        /// </summary>
        public AdditionalInformationLinkAttribute() { }
        /// <summary>
        /// Allows addition of additional information link on your calculation. A method can have multiple instances of this attribute.
        /// </summary>
        /// <param name="link">Link to be shown to user in the portal.</param>
        public AdditionalInformationLinkAttribute(string link)
        {
            // The value is stored as given, with no check that it is a well-formed link.
            _link = link;
        }
        /// <summary>
        /// Link to be shown to user in the portal.
        /// </summary>
        public virtual string Link
        {
            // This is null when the parameterless constructor was used.
            get { return _link; }
        }
    }
}
