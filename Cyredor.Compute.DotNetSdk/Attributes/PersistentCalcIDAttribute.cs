using System;

namespace Cyredor.Compute.DotNetSdk.Attributes
{
    /// <summary>
    /// A GUID identifier for the current calculation. Please see https://www.guidgenerator.com/ and copy one in the correct format (you do not need brackets {}).
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class PersistentCalcIDAttribute : Attribute
    {
        /// <summary>
        /// TheGUID of this calculation. Used for analytics.
        /// </summary>
        public string PersistentCalcID { get; set; }

        /// <summary>
        /// This constructor is private, so every use of the attribute must supply an ID, which is
        /// then validated.
        /// </summary>
        private PersistentCalcIDAttribute() { }

        /// <summary>
        /// A GUID identifier for the current calculation. Please see https://www.guidgenerator.com/ and copy one in the correct format (you do not need brackets {}).
        /// Once assigned, you should not change this. You will lose your existing analytics. Do not assign this to the current version of the method,
        /// assign it to the class if it is a class of static methods with many versions, assign it to assembly if it is a single method.
        /// </summary>
        /// <param name="persistentCalcID">
        /// a GUID corresponding to an Cyredor validated LibraryID. See https://www.guidgenerator.com/
        /// </param>
        public PersistentCalcIDAttribute(string persistentCalcID)
        {
            bool validCalcID;
            try
            {
                // Guid.Parse also accepts braced and other formats, such as "{...}" or 32 digits
                // with no dashes. The original string is stored as given, not a normalised form.
                Guid.Parse(persistentCalcID);
                validCalcID = true;
            }
            catch (FormatException)
            {
                // This is rethrown with a message that names the bad value. The original exception
                // is not kept as the inner exception.
                throw new FormatException(persistentCalcID + " is not a valid GUID.You must supply a valid GUID in the form: \tXXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX. Visit https://www.guidgenerator.com/ for one.");
            }
            catch (ArgumentNullException)
            {
                throw new ArgumentNullException(nameof(persistentCalcID), "The string to be parsed is null.");
            }

            // This is always true when reached, because every failure path above throws.
            if (validCalcID)
            {
                PersistentCalcID = persistentCalcID;
            }
        }
    }
}
