// Stand-in for Dynamo's WPF side (DynamoCoreWpf; not served): view extensions, node views and
// their customizations, and the view models they reach. WPF does not run here: these are compiled
// against, and followed through the code.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dynamo.Graph.Nodes;

namespace Dynamo.Wpf.Extensions
{
    public class ViewStartupParams { }

    public class ViewLoadedParams(Window dynamoWindow)
    {
        public Window DynamoWindow { get; } = dynamoWindow;
    }

    public interface IViewExtension
    {
        string UniqueId { get; }
        string Name { get; }
        void Startup(ViewStartupParams sp);
        void Loaded(ViewLoadedParams p);
        void Shutdown();
    }
}

namespace Dynamo.ViewModels
{
    public class DynamoViewModel
    {
        public string Version { get; set; } = "2.0.0";
        public ICommand DeleteCommand { get; set; }
        public void ExecuteCommand(Dynamo.Models.DynamoModel.RecordableCommand command) { }
    }

    public class NodeViewModel(DynamoViewModel dynamoViewModel, NodeModel node)
    {
        public DynamoViewModel DynamoViewModel { get; } = dynamoViewModel;
        public NodeModel NodeModel { get; } = node;
        public double X { get; set; }
        public double Y { get; set; }
    }
}

namespace Dynamo.Controls
{
    public class NodeView(Dynamo.ViewModels.NodeViewModel viewModel) : UserControl
    {
        public Dynamo.ViewModels.NodeViewModel ViewModel { get; } = viewModel;
        public Grid inputGrid { get; } = new();
    }
}

namespace Dynamo.Wpf
{
    public interface INodeViewCustomization<in T> : IDisposable where T : NodeModel
    {
        void CustomizeView(T model, Dynamo.Controls.NodeView nodeView);
    }
}
