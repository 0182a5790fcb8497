/*
 * Adds a "DrameZo" menu to Grasshopper's main menu when the plugin loads. PriorityLoad starts a
 * background task that polls until the document editor exists, then hands the menu building to the
 * editor's UI thread. The menu's entry collects every ComputeGh_v2 component in the active
 * document and opens an UpgradeComponentsTable window for them.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cyredor.Compute;

namespace Cyredor.Compute.Gh

{
    public class Startup : GH_AssemblyPriority
    {
        public Startup()
        {

        }

        // function executed on Grasshopper load
        public override GH_LoadingInstruction PriorityLoad()
        {
            // The wait runs on a separate task so loading is not held up while the editor does not
            // yet exist; Proceed is returned at once.
            Task startup = new Task(OnStartup);
            startup.Start();
            return GH_LoadingInstruction.Proceed;
        }

        #region ComputeUpgrade
        
        void OnStartup()
        {
            Grasshopper.GUI.GH_DocumentEditor editor = null;
            // Polls every 200 ms with no time limit; the loop ends only once Grasshopper has
            // created the editor.
            while (editor == null) {
                editor = Instances.DocumentEditor;
                Thread.Sleep(200);
            }
            
            // The menu belongs to the editor's UI thread, so it is changed there.
            editor.Invoke(new Action(() => this.Populate(editor.MainMenuStrip)));
        }

        void Populate(MenuStrip mms)
        {
            string computeStripName = "DrameZo";

            // The search looks only at top-level menu items and matches on each item's Name, not
            // its displayed text.
            ToolStripItem[] searchCompute = mms.Items.Find(computeStripName, false);
            ToolStripMenuItem computeItem;
            if (searchCompute.Length == 0) {
                computeItem = new ToolStripMenuItem(computeStripName);
            } else {
                computeItem = searchCompute[0] as ToolStripMenuItem;
            }

            mms.Items.Add(computeItem);
            PopulateSub(computeItem);
        }

        void PopulateSub(ToolStripMenuItem menu)
        {
            ToolStripMenuItem tsmUpgrade = new ToolStripMenuItem("Upgrade all components", null, TryAutoUpgradeAll);
            menu.DropDownItems.Add(tsmUpgrade);
        }

        /// <summary>
        /// Runs on the UI thread when the menu entry is clicked, and reads whichever document is
        /// open at that moment.
        /// </summary>
        private void TryAutoUpgradeAll(object sender, EventArgs e)
        {
            GH_Document doc = Instances.ActiveCanvas.Document;
            // With no document open there are no components to upgrade.
            if (doc == null)
                return;
            
            var allObjects = doc.Objects;

            // Only ComputeGh_v2 components are gathered; every other canvas object is skipped.
            List<ComputeGh_v2> allComputeComponents = new();
            foreach (var obj in allObjects)
            {
                if (obj is ComputeGh_v2 computeComponent)
                {
                    allComputeComponents.Add(computeComponent);
                }
            }

            var table = new UpgradeComponentsTable(allComputeComponents);
            table.Show();
        }


        #endregion

    } // end of class startup

}
