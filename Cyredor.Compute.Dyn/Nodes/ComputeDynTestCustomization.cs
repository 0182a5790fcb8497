/*
 * Adds an empty WPF grid to the input area of the ComputeDynTest node view once the host Dynamo
 * version is 2.0 or later. On an older version it sets an error on the model and returns before
 * anything is added. The view model and model are kept in fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Autodesk.DesignScript.Runtime;
using CoreNodeModels;
using CoreNodeModels.Input;
using Dynamo.Graph.Nodes;
using Dynamo.Controls;
using Dynamo.ViewModels;
using Dynamo.Wpf;
using Dynamo.Wpf.Extensions;
using Newtonsoft.Json;
using ProtoCore.AST.AssociativeAST;
using VMDataBridge;


namespace Cyredor.Compute.Dyn.Nodes
{
    public class ComputeDynTestCustomization : INodeViewCustomization<ComputeDynTest>
    {
        ComputeDynTest _computeDyn;
        DynamoViewModel _dynamoViewModel;

        public void CustomizeView(ComputeDynTest model, NodeView nodeView)
        {
            // Stored before the version check, so it is set even when the check returns early.
            _dynamoViewModel = nodeView.ViewModel.DynamoViewModel;

            // initialise the main UI control
            Grid grid = new Grid();

            // Complain if dynamo version is lower than needed
            if (Version.Parse(nodeView.ViewModel.DynamoViewModel.Version).CompareTo(new Version(2, 0)) < 0)
            {
                model.Error("Dynamo 2.0 or greater is required to run this package");
                return;
            }

            // Reached only on 2.0 or later, so _computeDyn stays null on older versions.
            _computeDyn = model;

            // The grid is empty; it only occupies the node's input area.
            nodeView.inputGrid.Children.Add(grid);

        }

        public void Dispose()
        {
        }
    }

}
