using System;

namespace Cyredor.Compute.DotNetSdk.Attributes
{
    /// <summary>
    /// Allows you to group your input parameters. A method can have multiple instances of this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class InputGroupAttribute : Attribute
    {
        /// <summary>
        /// ID of the input group. When labelling your input parameters, use this id to put them in this group.
        /// </summary>
        public string ID;
        /// <summary>
        /// Title of the input group.
        /// </summary>
        public string Title;
        /// <summary>
        /// Description of the input group.
        /// </summary>
        public string Description;
        /// <summary>
        /// Allows you to group your input parameters. A method can have multiple instances of this attribute.
        /// </summary>
        /// <param name="id">Name your parameters into different groups.</param>
        /// <param name="title">The title of the input group. This is shown to the user in the portal.</param>
        /// <param name="description">The description of the input group. This is shown to the user in the portal.</param>
        public InputGroupAttribute(string id, string title, string description)
        {
            // The ID is the key that an InputAttribute's inputGroup names to join this group. No
            // uniqueness check is made among the group attributes on one method.
            ID = id;
            Title = title;
            Description = description;
        }
    }
}
