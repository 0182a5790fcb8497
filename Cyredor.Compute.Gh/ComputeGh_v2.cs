using System;
using System.Linq;
using System.Threading.Tasks;
using Cyredor.Compute.Connect;
using Grasshopper.Kernel;

namespace Cyredor.Compute.Gh
{
	/// <summary>
	/// The Compute component: ComputeGh_v1's behaviour, shown in the toolbar, and able to upgrade its
	/// calculation to the newest version of the same calculation.
	/// </summary>
#pragma warning disable CS0612 // builds on the obsolete v1
	public class ComputeGh_v2 : ComputeGh_v1
#pragma warning restore CS0612
	{
		public override GH_Exposure Exposure => GH_Exposure.primary;

		public override Guid ComponentGuid => new Guid("5c1f0f0e-3b8e-4c57-9d0b-7a3b1e9c2f64");

		/// <summary>
		/// Moves the component to the newest revision of its calculation when its inputs are
		/// unchanged, so that the wires stay; says what was done.
		/// </summary>
		public async Task<string> TryUpgrade()
		{
			var status = await GetUpgradeStatus();
			if (!status.CanAutoUpgrade)
			{
				return $"{NickName}: {status.CantAutoUpgradeMessage}";
			}
			selectedCalc = status.CalculationToUpgradeTo;
			ExpireSolution(true);
			return $"{NickName}: upgraded to {Revision.Newest(selectedCalc.ChangeLog).Text}";
		}

		private async Task<UpgradeStatus> GetUpgradeStatus()
		{
			if (selectedCalc == null || string.IsNullOrEmpty(selectedCalc.PersistentCalcID))
			{
				return new UpgradeStatus("The calculation cannot be upgraded automatically");
			}
			var newest = (await Call.GetCalcsByPersistentCalcIdAsync(DesktopUtils.Client.Connection, selectedCalc.PersistentCalcID, latest: true, fields: "io")).FirstOrDefault();
			if (newest == null || !(Revision.Newest(newest.ChangeLog) > Revision.Newest(selectedCalc.ChangeLog)))
			{
				return new UpgradeStatus("Already up to date");
			}
			if (!newest.Inputs.OrderBy(i => i.Index).Select(i => i.Name).SequenceEqual(selectedCalc.Inputs.OrderBy(i => i.Index).Select(i => i.Name)))
			{
				return new UpgradeStatus($"The inputs of version {Revision.Newest(newest.ChangeLog).Text} differ: replace the component by hand");
			}
			return new UpgradeStatus
			{
				ComponentToUpgrade = this,
				CanAutoUpgrade = true,
				CalculationToUpgradeTo = newest
			};
		}
	}
}
