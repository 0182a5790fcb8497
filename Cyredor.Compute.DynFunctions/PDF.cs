using Autodesk.DesignScript.Runtime;
using Cyredor.Compute.Connect;

namespace Cyredor.Compute.DynFunctions
{
    /// <summary>
    /// Functions providing interface with PDF Services
    /// </summary>
    [IsVisibleInDynamoLibrary(false)]
    public static class PDF
    {
        /// <summary>
        /// Create HTML based PDF
        /// </summary>
        /// <param name="directory">Directory folder where PDF will be created.</param>
        /// <param name="filename">File name of PDF</param>
        /// <param name="HTML">html for the PDF.</param>
        /// <param name="author">Author will appear in information detail bottom right.</param>
        /// <param name="overwrite"></param>
        /// <returns></returns>
        public static bool Create(string directory, string filename, string HTML, string author, bool overwrite)
        {
            // Only the author comes from the caller; the other header fields are sent blank and
            // the locale is fixed to en.
            Cyredor.Compute.Connect.PDF.HeaderDetails headerDetails = new Cyredor.Compute.Connect.PDF.HeaderDetails
            {
                Author = author,
                JobNumber = "",
                Rev = "",
                MemberLocation = "",
                JobTitle = "",
                DrawingReference = "",
                CheckedBy = "",
                Locale = Cyredor.Compute.Connect.PDF.Locale.en,
            };

            Connection connection = new Connection();

            // Blocks until the remote call finishes; a failure surfaces as an exception from Wait
            // rather than a false return, so true only means the call completed.
            Cyredor.Compute.Connect.PDF.Create(directory, filename, HTML, connection, headerDetails, overwrite).Wait();

            return true;
        }
    }
}
