using Dynamo.Graph.Workspaces;
using Dynamo.Controls;

namespace Cyredor.Compute.Dyn
{
    public static class Globals
    {
        internal static HomeWorkspaceModel Hwm { get; set; }
        internal static System.Windows.Window DynamoWindow { get; set; }

        /// <summary>
        /// True when no Dynamo window was ever loaded, such as a command-line run.
        /// </summary>
        internal static bool IsHeadless {  get => DynamoWindow == null;  }
    }
}
