/*
 * Dynamo view extension whose only work is to store the Dynamo window in Globals when the UI
 * loads, which makes Globals.IsHeadless false for the nodes.
 */
using System;
using Dynamo.Wpf.Extensions;

namespace Cyredor.Compute.Dyn
{
    public class ViewExtension : IViewExtension, IDisposable
    {
        public string UniqueId => "027C4E8B-4BE0-4319-BCC7-77587FB40F23";

        public string Name => "DrameZo ViewExtension";

        public void Startup(ViewStartupParams sp)
        {
        }

        public void Loaded(ViewLoadedParams rp)
        {
            Globals.DynamoWindow = rp.DynamoWindow;
        }

        public void Shutdown()
        {
        }

        public void Dispose()
        {
        }
    }
}
