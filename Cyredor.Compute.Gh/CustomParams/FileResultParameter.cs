/*
 * Grasshopper parameter that carries GH_FileResult values between components. Both prompts return
 * cancel, so users cannot set a value by hand, and the hidden exposure keeps the parameter off the
 * toolbar.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;

namespace Cyredor.Compute.Gh.CustomParams
{
    public class FileResultParameter : GH_PersistentParam<GH_FileResult>
    {
        /// <summary>
        /// Hidden from the toolbar. It is meant to carry DrameZo file outputs.
        /// </summary>
        public FileResultParameter() : base("DrameZo file", "AC file", "DrameZo file output", "Cyredor", "Compute")
        {

        }

        /// <summary>
        /// Grasshopper identifies this parameter type by this id in saved documents, so it must
        /// stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("f8390f7f-1edb-4709-a641-058a5ad9ac69");

        public override GH_Exposure Exposure { get => GH_Exposure.hidden; }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_FileResult> values)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_FileResult value)
        {
            return GH_GetterResult.cancel;
        }
    }
}
