using Dynamo.Controls;
using Dynamo.ViewModels;
using Dynamo.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Cyredor.Compute.Dyn.Nodes
{
    /// <summary>
    /// Supplies the WPF view for ComputeDyn nodes and hands the node the view models it needs
    /// before the graph runs.
    /// </summary>
    public class ComputeDynCustomization : INodeViewCustomization<ComputeDyn>
    {
        private ComputeDyn _computeDyn;
        private DynamoViewModel _dynamoViewModel;

        /// <summary>
        /// At run-time, this method is called during the node
        /// creation. Place your custom UI creation logic here.
        /// </summary>
        /// <param name="model">The NodeModel representing the node's core logic.</param>
        /// <param name="nodeView">The NodeView representing the node in the graph.</param>
        public void CustomizeView(ComputeDyn model, NodeView nodeView)
        {
            _dynamoViewModel = nodeView.ViewModel.DynamoViewModel; // save this here as it is accessible later
            Grid grid = new Grid();

            model.dvm = _dynamoViewModel;
            model.nodeViewModel = nodeView.ViewModel;

            // On versions below 2.0 the node gets an error and no grid, so AddedToDocument is
            // never wired.
            if (Version.Parse(nodeView.ViewModel.DynamoViewModel.Version)
                      .CompareTo(new Version(2, 0)) < 0)
            {
                model.Error("Dynamo 2.0 or greater is required to run this package");
                return;
            }

            _computeDyn = model;

            // AddedToDocument runs only once the grid is loaded, when the node view is already in
            // the visual tree.
            grid.Loaded += _computeDyn.AddedToDocument;
            nodeView.inputGrid.Children.Add(grid);
        }

        public void Dispose()
        {
            //No dispose
        }
    }
}
