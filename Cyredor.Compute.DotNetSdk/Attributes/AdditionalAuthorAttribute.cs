using System;
namespace Cyredor.Compute.DotNetSdk.Attributes
{
    /// <summary>
    /// Allows addition of authors of a calculation. A method can have multiple instances of this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class AdditionalAuthorAttribute : Attribute
    {
        private string author;

        /// <summary>
        /// Allows addition of authors of a calculation. A method can have multiple instances of this attribute.
        /// </summary>
        public AdditionalAuthorAttribute() { }

        /// <summary>
        /// Allows addition of authors of a calculation. A method can have multiple instances of this attribute.
        /// </summary>
        /// <param name="additionalAuthorEmail">
        /// The email addesses of an additional calculation author.
        /// <para>e.g.</para> 
        /// <para>An email instance must contain a leading alphanumeric string containing any alphanumeric characters, as well as "-" and "_" which can occur one or more times.</para>
        /// <para>This is then followed by the "@" symbol.</para>
        /// <para>This is then followed by one or more sub-domains which can contain any alphanumeric character as well as "-" and "_" but they cannot be leading or trailing. Each sub-domain must be separated by a ".".</para>
        /// <para>Lastly, the email instance is finished off with a top-level domain of between 2-6 alphabet characters.</para>
        /// </param>
        public AdditionalAuthorAttribute(string additionalAuthorEmail)
        {
            // The constructor does not check the email against the format described above.
            author = additionalAuthorEmail;
        }

        /// <summary>
        /// The email address of the author.
        /// </summary>
        public virtual string Author
        {
            // This is null when the parameterless constructor was used.
            get { return author; }
        }
    }
}
