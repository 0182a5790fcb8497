using System.Drawing;
using System.Resources;

namespace Cyredor.Compute.Gh.Properties
{
    /// <summary>
    /// The icons of Resources.resx (blank placeholders).
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager ResourceManager = new("Cyredor.Compute.Gh.Properties.Resources", typeof(Resources).Assembly);

        internal static Bitmap compute_24 => (Bitmap)ResourceManager.GetObject(nameof(compute_24))!;

        internal static Bitmap DOWNLOAD => (Bitmap)ResourceManager.GetObject(nameof(DOWNLOAD))!;

        internal static Bitmap JOB => (Bitmap)ResourceManager.GetObject(nameof(JOB))!;

        internal static Bitmap PDF => (Bitmap)ResourceManager.GetObject(nameof(PDF))!;

        internal static Bitmap OpenPDF => (Bitmap)ResourceManager.GetObject(nameof(OpenPDF))!;

        internal static Bitmap OpenFolder => (Bitmap)ResourceManager.GetObject(nameof(OpenFolder))!;
    }
}
