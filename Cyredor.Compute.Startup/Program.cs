/*
 * Runs a startup sequence of three independent stages. It refreshes library versions for enabled
 * services and saves them, launches a local updater if one is installed, then reports the assembly
 * version to PostHog. Empty catches isolate the stages, so a failure in one never stops the later
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Cyredor.Compute.DesktopUtils;

namespace Cyredor.Compute.Startup;

internal class Program
{
	private static async Task Main(string[] args)
	{
		try
		{
			try
			{
				ExcelServices excelServices = new();
				var services = excelServices.GetServices();
				var libraryIdToLibrary = await excelServices.GetLibrariesAsDictionary();
				foreach (var service in services)
				{
					if (!service.Enabled)
					{
						continue;
					}

					// Disabled services are skipped, so only enabled services get a version
					// refresh.
					await excelServices.RefreshLibraryVersion(service, libraryIdToLibrary);
				}

				// This save is reached only if every refresh succeeded; a throw skips it, but the
				// updater stage still runs.
				excelServices.SetServices(services);
			}
			catch
			{
			}

			var updaterUnpackFolder = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				"Cyredor",
				"Compute",
				"Updater"
			);
			var updaterFilePath = Path.Combine(updaterUnpackFolder, "DorlaDor.exe");
			if (File.Exists(updaterFilePath))
			{
				// The process is started without waiting for it, so Main moves on to the version
				// report while the updater runs.
				Process.Start(
					new ProcessStartInfo
					{
						FileName = updaterFilePath,
						WindowStyle = ProcessWindowStyle.Hidden,
						WorkingDirectory = updaterUnpackFolder,
						Arguments = "-startup"
					}
				);
			}
		}
		catch
		{
		}

		try
		{
			var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			var properties = new Dictionary<string, object>
			{
				["installedVersion"] = version
			};
			await PostHog.SendToPostHog("DesktopInstalledVersion", properties);
		}
		catch
		{
		}
	}
}
