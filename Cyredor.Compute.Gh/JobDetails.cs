/*
 * Grasshopper component that gathers optional job fields into a HeaderDetails value for PDF
 * headers. The job number is shared through Utils.JobNumber. An empty input falls back to the
 * stored number, and each accepted number is stored back, so a later solve with the input blank
 * reuses the last one entered. With neither an input nor a stored number it warns and outputs
 * nothing. The locale text is normalised, and anything other than 'en' or 'de' falls back to 'en'
 * before it is parsed into Locale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Cyredor.Compute.Connect.PDF;
using Cyredor.Compute.Gh.Properties;
using Grasshopper.Kernel;

namespace Cyredor.Compute.Gh
{
    public class JobDetails : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the JobDetails class.
        /// </summary>
        public JobDetails()
          : base("Job", "Job",
              "Set job details. Projects will not be charged for use of DrameZo, however project usage data is critical for justifying continued support of this product. Also provides information to PDF headers.",
              "Cyredor", "Compute")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Job number", "JN", "Job number", GH_ParamAccess.item);
            pManager.AddTextParameter("Job title", "JT", "Job title", GH_ParamAccess.item);
            pManager.AddTextParameter("Author", "A", "Author", GH_ParamAccess.item);
            pManager.AddTextParameter("Checked by", "CB", "Checked by", GH_ParamAccess.item);
            pManager.AddTextParameter("Revision", "Rev", "Revision", GH_ParamAccess.item);
            pManager.AddTextParameter("Member location", "ML", "Member location", GH_ParamAccess.item);
            pManager.AddTextParameter("Drawing reference", "DR", "Drawing reference", GH_ParamAccess.item);
            pManager.AddTextParameter("Locale", "L", "Language to use in auto-generated parts of PDF headers, options are 'en' or 'de' currently", GH_ParamAccess.item);

            // Every input is optional, so the component solves with any of them unconnected.
            // GetData then leaves the variable at its empty-string default.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new HeaderDetailsParam(), "Job details", "JD", "Job details, to be used in PDF headers.", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string jobNumber = "";
            DA.GetData(0, ref jobNumber);
            string jobTitle = "";
            DA.GetData(1, ref jobTitle);
            string author = "";
            DA.GetData(2, ref author);
            string checkedBy = "";
            DA.GetData(3, ref checkedBy);
            string rev = "";
            DA.GetData(4, ref rev);
            string memberLocation = "";
            DA.GetData(5, ref memberLocation);
            string drawingReference = "";
            DA.GetData(6, ref drawingReference);
            string locale = "";
            DA.GetData(7, ref locale);

            // For example, an empty input with nothing stored gives the warning, while an empty
            // input with 'J-100' stored carries on with 'J-100'.
            if (string.IsNullOrEmpty(jobNumber) && string.IsNullOrEmpty(Utils.JobNumber))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Enter a job number");
                return;
            }

            if (string.IsNullOrEmpty(jobNumber))
            {
                jobNumber = Utils.JobNumber;
            }

            // Writing the number back, even when it is unchanged, keeps the shared value equal to
            // the one this solve used.
            Utils.JobNumber = jobNumber;

            // Lowercasing and trimming first lets an input of ' DE ' match 'de'.
            locale = locale.ToLower().Trim();

            List<string> allowableLocales = new List<string>()
            {
                "en", "de"
            };

            // An empty locale silently becomes 'en'; an unsupported one also becomes 'en' but
            // leaves a Blank-level message.
            if (string.IsNullOrEmpty(locale))
            {
                locale = "en";
            }
            else if (!allowableLocales.Contains(locale)) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, $"Locale '{locale}' not supported, defaulting to 'en'");
                locale = "en";
            }

            // Here locale can only be 'en' or 'de', and TryParse matches it against the Locale
            // member names.
            Locale PdfLocale = Locale.en;
            Enum.TryParse<Locale>(locale, out PdfLocale);

            // Unconnected text fields pass into the header as empty strings.
            HeaderDetails headerDetails = new()
            {
                JobNumber = jobNumber,
                JobTitle = jobTitle,
                Author = author,
                CheckedBy = checkedBy,
                Rev = rev,
                MemberLocation = memberLocation,
                DrawingReference = drawingReference,
                Locale = PdfLocale
            };

            // The value is wrapped in HeaderDetailsGoo so that it matches the HeaderDetailsParam
            // output.
            DA.SetData(0, new HeaderDetailsGoo(headerDetails));
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Cyredor.Compute.Gh.Properties.Resources.JOB;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("9a761114-8f33-11ec-b909-0242ac120002"); }
        }
    }
}
