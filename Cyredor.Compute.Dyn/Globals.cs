using Dynamo.Graph.Workspaces;
using Dynamo.Controls;

namespace Cyredor.Compute.Dyn
{
    public static class Globals
    {
        internal static HomeWorkspaceModel Hwm { get; set; }
        // Held as object so that the headless path, which only asks whether there is a window,
        // does not need WPF loaded.
        internal static object DynamoWindow { get; set; }

        /// <summary>
        /// True when no Dynamo window was ever loaded, such as a command-line run.
        /// </summary>
        internal static bool IsHeadless {  get => DynamoWindow == null;  }
    }
}
