using System;

namespace Cyredor.Compute.DotNetSdk.Attributes
{
    /// <summary>
    /// Allows addition of search tags of a calculation. A method can have multiple instances of this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class TagAttribute : Attribute
    {
        /// <summary>
        /// Alloww addition of search tags of a calculation. A method can have multiple instances of this attribute.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Alloww addition of search tags of a calculation. A method can have multiple instances of this attribute.
        /// </summary>
        public TagAttribute() { }

        /// <summary>
        /// Alloww addition of search tags of a calculation. A method can have multiple instances of this attribute.
        /// </summary>
        /// <param name="tag">Allow addition of search tags of a calculation, used to find the calculation on the marketplace. </param>
        public TagAttribute(string tag)
        {
            // The tag is stored as given. It may be null or a duplicate of another tag on the same
            // member.
            Tag = tag;
        }
    }
}
