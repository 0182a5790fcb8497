/*
 * Lets the PDF HeaderDetails type travel through Grasshopper wires: HeaderDetailsGoo wraps the
 * value, and HeaderDetailsParam is the parameter type that carries it, used as the Job component's
 * output.
 */
using System;
using static Cyredor.Compute.Connect.PDF;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace Cyredor.Compute.Gh
{
    public class HeaderDetailsGoo : GH_Goo<HeaderDetails>
    {
        /// <summary>
        /// The parameterless constructor holds a new HeaderDetails, so a default instance is valid.
        /// </summary>
        public HeaderDetailsGoo() {
            Value = new HeaderDetails();
        }

        public HeaderDetailsGoo(HeaderDetails that)
        {
            Value = that;
        }

        public HeaderDetailsGoo(HeaderDetailsGoo that)
        {
            Value = that.Value;
        }

        /// <summary>
        /// Only a null value, which can come in through the HeaderDetails constructor, makes the
        /// goo invalid.
        /// </summary>
        public override bool IsValid => Value is not null;

        public override string TypeName => "HeaderDetails";

        public override string TypeDescription => "Header details for PDF printing";

        public override string ToString()
        {
            return "Header details";
        }

        /// <summary>
        /// Duplicates through the copy constructor, which assigns the same Value to the new
        /// wrapper.
        /// </summary>
        public override IGH_Goo Duplicate()
        {
            return new HeaderDetailsGoo(this);
        }
    }

    public class HeaderDetailsParam : GH_Param<HeaderDetailsGoo>
    {
        public HeaderDetailsParam()
          : base(
              new GH_InstanceDescription(
                "Header details parameter",
                "HeaderDetails",
                "Header details",
                "Cyredor",
                "Compute"
              )
            )
        { }

        public override Guid ComponentGuid
        {
            get { return new Guid("b4b185be-8f32-11ec-b909-0242ac120002"); }
        }

        /// <summary>
        /// Hidden keeps this parameter off the toolbar; it still appears as the output type of the
        /// Job component.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Cyredor.Compute.Gh.Properties.Resources.JOB;
            }
        }
    }
}
