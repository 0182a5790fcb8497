/*
 * Assembly metadata that Grasshopper reads for this plugin; the fixed Id identifies the assembly,
 * and the other entries are a name and empty or null values.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace Cyredor.Compute.Gh
{
    public class GhInfo : GH_AssemblyInfo
    {
        public override string Name => "DrameZoGh";
        public override Bitmap Icon => null;
        public override string Description => "";
        public override Guid Id => new Guid("96d8da46-6454-420e-bd86-117804081e4d");
        public override string AuthorName => "";
        public override string AuthorContact => "";
    }
}
