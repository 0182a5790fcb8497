/*
 * Grasshopper component that, when its Download input is true, downloads a file result to a given
 * path on a background task and outputs whether the download finished. It follows the task-capable
 * pattern. In the pre-solve pass SolveInstance starts DownloadFile with Task.Run and queues the
 * task. In the following pass it reads that task's result back with GetSolveResults. A false
 * Download input ends both passes early, outputs false and starts no task.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

using Grasshopper.Kernel;

using Cyredor.Compute.Gh.Properties;

using Cyredor.Compute.Gh.CustomParams;
using System.Windows.Forms;
using Newtonsoft.Json;
using Cyredor.Compute.Models;
using System.Threading.Tasks;
using Sentry;

namespace Cyredor.Compute.Gh
{
    public class DownloadFileComponent : GH_TaskCapableComponent<bool>
    {
        public DownloadFileComponent()
          : base("Download file", "Download", "Download an DrameZo file", "Cyredor", "Compute")
        {
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.DOWNLOAD;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("b7aeb7cc-4da9-4bba-90e3-8fc0a62051fa"); }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The order of registration fixes the indices 0, 1 and 2 that SolveInstance reads, and
            // none of these inputs is marked optional.
            pManager.AddParameter(new FileResultParameter(), "DrameZo file", "AC_F", "The DrameZo file to download", GH_ParamAccess.item);
            pManager.AddTextParameter("Download path", "Path", "The location to download the file to, include full path including final file name", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Download", "Download", "Whether to download the file", GH_ParamAccess.item);
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Downloaded", "Downloaded", "Returns true when the download is finished", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_FileResult acFileResult = null;
            DA.GetData(0, ref acFileResult);
            string path = "";
            DA.GetData(1, ref path);
            bool download = false;
            DA.GetData(2, ref download);

            // When Download is false nothing runs and the output is false.
            if (!download)
            {
                DA.SetData(0, false);
                return;
            }

            // In the pre-solve pass the download is only started; its result reaches the output in
            // the next pass.
            if (InPreSolve)
            {
                Task<bool> taskDownload = Task.Run(() => DownloadFile(acFileResult, path));
                TaskList.Add(taskDownload);
                return;
            }

            // Collect output
            bool downloaded;
            // GetSolveResults returns false when no result was stored for this iteration, and the
            // output is then left unset.
            if (!GetSolveResults(DA, out downloaded))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error in downloading");

                return;
            }
            DA.SetData(0, downloaded);
        }

        /// <summary>
        /// Returns false without touching the path when no file result arrived. Otherwise it
        /// returns true once DownloadAsync completes, and any exception thrown there faults the
        /// returned task.
        /// </summary>
        private async Task<bool> DownloadFile(GH_FileResult gh_fileResult, string path)
        {
            if (gh_fileResult is null)
            {
                return false;
            }

            await gh_fileResult.FileResult.DownloadAsync(path);
            return true;
        }
    }
}
