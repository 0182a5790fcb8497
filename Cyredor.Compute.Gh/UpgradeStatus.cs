/*
 * Result of checking one component for an upgrade: the component, whether it can be upgraded
 * automatically, the calculation to move to, or a message explaining why it cannot.
 */
using Cyredor.Compute.Models;

namespace Cyredor.Compute.Gh
{
    public class UpgradeStatus
    {
        public ComputeGh_v2 ComponentToUpgrade { get; set; }
        public bool CanAutoUpgrade { get; set; }
        public Calc CalculationToUpgradeTo { get; set; }
        public string CantAutoUpgradeMessage { get; set; } = "";

        public UpgradeStatus()
        {

        }

        /// <summary>
        /// Builds a status that cannot be auto-upgraded, carrying the reason as its message.
        /// </summary>
        public UpgradeStatus(string cantAutoUpgradeMessage)
        {
            CanAutoUpgrade = false;
            CantAutoUpgradeMessage = cantAutoUpgradeMessage;
        }
    }
}
