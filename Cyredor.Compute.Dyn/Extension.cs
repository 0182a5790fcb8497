/*
 * Dynamo extension that, once Dynamo is ready, records the current home workspace in Globals and
 * keeps it current, so the nodes can read and switch its run settings.
 */
using System;


using Dynamo.Extensions;
using Dynamo.Graph.Workspaces;

namespace Cyredor.Compute.Dyn
{
    public class Extension : IExtension, IDisposable
    {
        public string UniqueId => "027C4E8B-4BE0-4319-BCC7-77587FB40F24";

        public string Name => "DrameZo Extension";

        public void Startup(StartupParams sp)
        {
        }

        public void Ready(ReadyParams rp)
        {
            // Starts out headless; only the view extension's Loaded stores a window.
            Globals.DynamoWindow = null;
            Globals.Hwm = rp.CurrentWorkspaceModel as HomeWorkspaceModel;
            rp.CurrentWorkspaceChanged += Rp_CurrentWorkspaceChanged;
        }

        private void Rp_CurrentWorkspaceChanged(IWorkspaceModel obj)
        {
            // Switching to a workspace that is not a home workspace sets Hwm to null.
            Globals.Hwm = obj as HomeWorkspaceModel;
        }

        public void Shutdown()  { }

        public void Dispose(){ }
    }
}
