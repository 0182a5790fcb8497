/*
 * Prints HTML to a PDF through the Connect PDF helper, using a directory, a filename, optional job
 * header details and an overwrite flag. SolveInstance awaits each print, so later iterations can
 * start before earlier prints finish, and a shared counter tracks how many are still running. Once
 * none are left and nothing failed, it stores the last path, folder and HTML. The Open PDF and
 * Open Folder menu items and the help view read those stored values.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Grasshopper.Kernel;
using Cyredor.Compute.Connect;
using Cyredor.Compute.DesktopUtils;

using System.Diagnostics;
using System.IO;
using PDFHelper = Cyredor.Compute.Connect.PDF;

namespace Cyredor.Compute.Gh
{
	public class PDF : GH_Component
	{
		/// <summary>
		/// Prints started but not yet finished in the current solution. Iteration 0 resets it and
		/// _inError, so a failure in any iteration stops later completions from clearing its
		/// message.
		/// </summary>
		private int _printing = 0;
		private bool _inError = false;
		private string FileNameAndPath;
		private string Path;
		private string Html;

		public PDF()
		  : base("PDF", "PDF", "Print HTML to PDF with an Cyredor border", "Cyredor", "Compute")
		{ }

		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			pManager.AddTextParameter("Directory", "D", "Directory (folder) to plate the generated pdf within", GH_ParamAccess.item);
			pManager.AddTextParameter("Filename", "F", "Filename of the generated pdf", GH_ParamAccess.item);
			pManager.AddTextParameter("HTML", "HTML", "HTML to pass to the pdf generator", GH_ParamAccess.item);
			pManager.AddParameter(new HeaderDetailsParam(), "Job details", "JD", "Job details, to be used in PDF headers.", GH_ParamAccess.item);
			pManager.AddBooleanParameter("Overwrite?", "O?", "If true component will overwrite files if they exist at the path", GH_ParamAccess.item);

			// header details are optional
			pManager[3].Optional = true;

			// overwrite is optional
			pManager[4].Optional = true;
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{

		}

		protected override async void SolveInstance(IGH_DataAccess DA)
		{
			if (DA.Iteration == 0)
			{
				_printing = 0;
				_inError = false;
			}

			string dir = string.Empty;
			string filename = string.Empty;
			string html = string.Empty;
			HeaderDetailsGoo headerGoo = new HeaderDetailsGoo();
			bool Overwrite = false;

			if (!DA.GetData(0, ref dir)) { return; }
			if (!DA.GetData(1, ref filename)) { return; }
			if (!DA.GetData(2, ref html)) { return; }
			// Job details and overwrite may be unconnected; the defaults then stay, and a null goo
			// falls back to empty HeaderDetails below.
			DA.GetData(3, ref headerGoo);
			DA.GetData(4, ref Overwrite);

			PDFHelper.HeaderDetails headerDetails = new PDFHelper.HeaderDetails();
			if (headerGoo != null)
			{
				headerDetails = headerGoo.Value;
			}

			if (string.IsNullOrEmpty(filename))
			{
				this.ClearRuntimeMessages();
				this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input filename is blank");
				return;
			}

			try
			{
				_printing++;
				// Only the first print of a solution posts the message, so three iterations add it
				// once, not three times.
				if (_printing == 1)
					this.AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Printing...");
				// Awaiting hands control back to Grasshopper, which may run the next iteration
				// before this print completes.
				await PDFHelper.Create(dir, filename, html, Client.Connection, headerDetails, Overwrite);
				_printing--;
			}
			catch (Exception ex)
			{
				this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
				_inError = true;
			}

			// Stores results only when the last outstanding print has finished and none failed.
			if (_printing == 0 && !_inError)
			{
				this.ClearRuntimeMessages();
				// dir and filename are joined with a separator where dir has none.
				this.FileNameAndPath = System.IO.Path.Combine(dir, filename);
				this.Path = dir;
				this.Html = html;
			}
		}

		protected override System.Drawing.Bitmap Icon => Cyredor.Compute.Gh.Properties.Resources.PDF;

		public override Guid ComponentGuid => new Guid("ff28609d-b5f6-4ee3-beff-31f1828ef57d");

		protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
		{
			Menu_AppendItem(menu, "Open PDF", OpenPDF, Properties.Resources.OpenPDF);
			Menu_AppendItem(menu, "Open Folder", OpenFolder, Properties.Resources.OpenFolder);
		}

		private void OpenPDF(Object sender, EventArgs e)
		{
			// OpenPDF only acts once a print has finished and the file it opens exists.
			string pdfPath = this.FileNameAndPath + (this.FileNameAndPath?.EndsWith(".pdf") == true ? "" : ".pdf");
			// The checked path gets ".pdf" unless it already ends with it, so "out/calc" is looked
			// up as "out/calc.pdf".
			if (this.FileNameAndPath != null && File.Exists(pdfPath))
			{
				ProcessStartInfo startInfo = new ProcessStartInfo
				{
					FileName = pdfPath,
					UseShellExecute = true
				};
				// Shell execute opens the file with whatever application is associated with .pdf
				// files.
				Process.Start(startInfo);
			}
		}

		private void OpenFolder(Object sender, EventArgs e)
		{
			try
			{
				// With no stored folder, explorer is started without arguments.
				Process.Start("explorer.exe", this.Path == null ? Array.Empty<string>() : new[] { this.Path });
			}
			catch (Exception ex)
			{
				this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
			}
		}

		protected override string HtmlHelp_Source()
		{
			// Once a print succeeds, the component help shows the last printed HTML.
			if (this.Html != null)
				return this.Html;
			else return base.HtmlHelp_Source();
		}
	}
}
