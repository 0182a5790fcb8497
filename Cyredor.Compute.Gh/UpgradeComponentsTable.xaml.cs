/*
 * WPF window that asks each given component to upgrade itself and then shows their combined status
 * messages. Every TryUpgrade call is started before any is awaited, so the upgrades run at the
 * same time. The progress indicator stays until every task has finished, or until the list turns
 * out to be null or empty, and then the message text replaces it.
 */
using Cyredor.Compute.DotNetSdk;
using Cyredor.Compute.DotNetSdk.FileIO;
using Grasshopper;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Grasshopper.Kernel;
using System.Text;

namespace Cyredor.Compute.Gh
{
    /// <summary>
    /// Interaction logic for UpgradeComponentsTable.xaml
    /// </summary>
    public partial class UpgradeComponentsTable : Window
    {
        public UpgradeComponentsTable(List<ComputeGh_v2> allComputeComponents)
        {
            InitializeComponent();

            HandleComponents(allComputeComponents);
        }

        /// <summary>
        /// Called from the constructor, so the window can appear while the upgrades are still
        /// running.
        /// </summary>
        private async void HandleComponents(List<ComputeGh_v2> allComputeComponents)
        {
            if (allComputeComponents == null || allComputeComponents.Count == 0)
            {
                ShowMessage("No DrameZo components on the canvas");
                return;
            }

            // run upgrade check and then sync them all
            List<Task<string>> allStatus = new();
            foreach (var item in allComputeComponents) {
                Task<string> status = item.TryUpgrade();
                allStatus.Add(status);
            }
            await Task<string>.WhenAll(allStatus);

            StringBuilder sb = new StringBuilder();
            // WhenAll has completed, so reading Result does not block. Messages keep the
            // components' order, each followed by a blank line.
            foreach (var status in allStatus) {
                string message = status.Result;
                sb.AppendLine(message);
                sb.AppendLine();
            }

            ShowMessage(sb.ToString());
        }

        private void ShowMessage(string message)
        {
            this.progress.Visibility = Visibility.Hidden;
            msg.Text = message;
            msg.Visibility = Visibility.Visible;
        }
    }
}
