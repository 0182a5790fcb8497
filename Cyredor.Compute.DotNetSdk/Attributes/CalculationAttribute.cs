using Cyredor.Compute.DotNetSdk.Enums;
using System;

namespace Cyredor.Compute.DotNetSdk.Attributes
{
    /// <summary>
    /// Adds a title, description (required), author, and quality rating to your calculation.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class CalculationAttribute : Attribute
    {
        private string _title;
        private string _description;
        private string _authorEmail;
        private LevelOfReview _lor;

        /// <summary>
        /// Adds general information about your calculation..
        /// </summary>
        public CalculationAttribute() { }

        /// <summary>
        /// Adds general information about your calculation..
        /// </summary>
        /// <param name="title">Gives your calculation a title.</param>
        /// <param name="description">Gives your calculation a description.</param>
        /// <param name="authorEmail">The Email of the primary author of this calculation. 
        /// <para>The Email instance must contain a leading alphanumeric string containing any alphanumeric characters, as well as "-" and "_" which can occur one or more times.</para>
        /// <para>This is then followed by the "@" symbol.</para>
        /// <para>This is then followed by one or more sub-domains which can contain any alphanumeric character as well as "-" and "_" but they cannot be leading or trailing. Each sub-domain must be separated by a ".".</para>
        /// <para>Lastly, the email instance is finished off with a top-level domain of between 2-6 alphabet characters. </para>
        /// </param>
        /// <param name="lor">The quality rating of the calculation.</param>
        public CalculationAttribute(string title, string description, string authorEmail, LevelOfReview lor)
        {
            // No argument is checked here, even though the description is marked as required and
            // the email format is documented above.
            _title = title;
            _description = description;
            _authorEmail = authorEmail;
            // With the parameterless constructor, the level of review defaults to WorkInProgress,
            // the first enum value.
            _lor = lor;
        }

        /// <summary>
        /// Gives your calculation a title.
        /// </summary>
        public virtual string Title
        {
            // This is null when the parameterless constructor was used.
            get { return _title; }
        }

        /// <summary>
        /// Desctiption of your calculation.
        /// </summary>
        public virtual string Description
        {
            get { return _description; }
        }

        /// <summary>
        /// The Email of the primary author of this calculation. 
        /// </summary>
        public virtual string AuthorEmail
        {
            get { return _authorEmail; }
        }

        /// <summary>
        /// The quality rating of the calculation..
        /// </summary>
        public virtual LevelOfReview LOR
        {
            get { return _lor; }
        }
    }
}
