/*
 * Runs a background worker that empties a queue of calcs and installs, from each calc's remote
 * server, the library version the calc belongs to. For each queued entry it checks the local
 * database. When the calc is unknown locally, or its local library version is not marked
 * installed, it fetches the calc and, if the server flags it for local download, runs the zip
 * download and the metadata import at the same time. On success the local version is marked
 * installed, its process is started and warmed up. When a download task fails, the folder and the
 * saved records are removed. After the queue is empty the worker blocks on EWH until signalled.
 */
using Cyredor.Compute.Connect;
using Cyredor.Compute.Local.Models;
using Cyredor.Compute.Local.Proxy.Exceptions;
using Cyredor.Compute.Local.Proxy.Models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.IO.Compression;
using LocalModels = Cyredor.Compute.Local.Models;
using RemoteModels = Cyredor.Compute.Models;

namespace Cyredor.Compute.Local.Proxy.Services
{
	public class Downloader : IDownloader
	{
		private readonly IProcessManager _processManager;
		private readonly IServiceScopeFactory _serviceScopeFactory;
		private readonly ILogger<Downloader> _logger;
		private readonly IHttpClientFactory _httpClientFactory;
		/// <summary>
		/// Auto-reset handle that wakes the worker. A Set while the worker is busy stays signalled,
		/// so the worker runs one more pass right after it returns to WaitOne.
		/// </summary>
		public EventWaitHandle EWH { get; }
		/// <summary>
		/// Background thread, so it does not keep the process alive on shutdown.
		/// </summary>
		private Thread? t;

		public Downloader
		(
			IProcessManager processManager, 
			IServiceScopeFactory scopeFactory, 
			ILogger<Downloader> logger,
			IHttpClientFactory httpClientFactory
		)
		{
			_processManager = processManager;
			_serviceScopeFactory = scopeFactory;
			EWH = new EventWaitHandle(initialState: false, EventResetMode.AutoReset);
			_logger = logger;
			this._httpClientFactory = httpClientFactory;
			// The worker starts as soon as the service is constructed. Each call to
			// StartDownloadProcess starts another thread that shares the same handle.
			StartDownloadProcess();
		}

		public void StartDownloadProcess()
		{
			t = new(start: DownloadProcess)
			{
				IsBackground = true
			};
			t.Start();
		}

		/// <summary>
		/// The thread only runs this async void method up to its first incomplete await. The rest
		/// continues as task continuations, so the loop never exits and any exception is handled
		/// inside it.
		/// </summary>
		private async void DownloadProcess()
		{
			// entry point of DownloadProcess and will be run forever in a background thread
			while (true)
			{
				try
				{
					// A fresh scope per pass gives a new context and new scoped services. Entities
					// tracked during a failed pass are disposed with it and do not leak into the
					// next pass.
					using var scope = _serviceScopeFactory.CreateScope();
					var context = scope.ServiceProvider.GetRequiredService<LocalModels.ComputeLocalContext>();
					var downloadQueue = scope.ServiceProvider.GetRequiredService<IDownloadQueue>();
					var serverHandler = scope.ServiceProvider.GetRequiredService<IServerHandler>();
					var functionRequest = scope.ServiceProvider.GetRequiredService<IFunctionRequest>();

					// Each entry is read with Get and dropped with Remove in the finally block,
					// whether it succeeded or not.
					while (downloadQueue.Count() != 0)
					{
						var currCalc = downloadQueue.Get();
						// The item leaves the queue also when its lookup fails, so the next one can run.
						try
						{
							// An exception here or from the Single calls below leaves the inner
							// loop after the finally block has run. Remaining entries then wait in
							// the queue until the handle is next signalled.
							RemoteServer remoteServer = serverHandler.GetServer(currCalc.ServerUrl);

							// run download process based only on calc
							if (!context.Calcs.Any(c => c.CalcId == currCalc.CalcId && c.ServerId == remoteServer.ServerId))
							{
								await FullDownload(currCalc, context, remoteServer, functionRequest);
							}
							else // download process based on localLibraryVersion, ie. if you are only downloading the whole localLibraryVersion
							{
								LocalModels.LibraryVersion lib = context.Calcs.Include(c => c.LibraryVersion).Single(c => c.CalcId == currCalc.CalcId && c.ServerId == remoteServer.ServerId).LibraryVersion;

								LocalModels.LocalLibraryVersion localLibraryVersion = context.LocalLibraryVersions.Single(v => v.LibraryVersionId == lib.LibraryVersionId && v.ServerId == remoteServer.ServerId);

								// Status is 0 when DownloadMetaData creates the record and becomes
								// 1 only after both download tasks succeed, so 0 means a previous
								// install did not finish.
								if (localLibraryVersion.InstallationStatus == 1) // completed in DB
								{
									PrintError("calc already downloaded");
								}
								else
								{
									Print("Downloading due to InstallationStatus == 0");
									await this.FullDownload(currCalc, context, remoteServer, functionRequest);
								}
							}
						}
						finally
						{
							downloadQueue.Remove();
						}
					}

				}
				catch (Exception e)
				{
					PrintError("err in DownloadProcess: " + e);
					_logger.LogError("err in DownloadProcess\n" + e);
				}

				EWH.WaitOne();

			}
		}

		/// <summary>
		/// Catches everything from Download so that one failing calc does not stop the rest of the
		/// queue.
		/// </summary>
		private async Task FullDownload(LocalModels.DownloadQueue? calc, ComputeLocalContext context, RemoteServer remoteServer, IFunctionRequest functionRequest)
		{

			try
			{
				await this.Download(calc!, context, remoteServer, functionRequest);
			}
			catch (Exception d)
			{
				PrintError("[Downloader] Error in Download, final catch\n" + d);
				_logger.LogError("[Downloader] Error in Download, final catch\n" + d);
			}

		}

		private async Task<bool> Download(LocalModels.DownloadQueue calc, ComputeLocalContext context, RemoteServer remoteServer, IFunctionRequest functionRequest)
		{
			// Function service meta information needs to be downloaded.

			var connection = new Connection()
			{
				RemoteServerAddress = remoteServer.ServerUrl,
				ServerAddress = remoteServer.ServerUrl
			};

			var calcId = calc.CalcId;
			string? r;
			try
			{
				// The calc is requested together with its library version. If the request fails,
				// nothing has been written yet and false is returned.
				r = await Call.GenericAsync(connection, $"calcs/{calcId}?fields=libraryVersion");
			}
			catch (Exception e)
			{
				PrintError("[Downloader] error getting calc\n" + e);
				_logger.LogError("[Downloader] error getting calc\n" + e);
				return false;
			}
			// If the body deserializes to null or LocalStatus is not 1, nothing is installed and
			// the method falls through to return true.
			var fullCalc = JsonConvert.DeserializeObject<RemoteModels.Calc>(r);

			// check exit state
			if (fullCalc is not null && fullCalc.LibraryVersion.LocalStatus == 1) // LocalStatus 1: Download. we must download it
			{
				// this means we need to download this function library service


				_logger.LogInformation("downloading " + fullCalc.LibraryVersion.LibraryVersionId);


				int libraryVersionId = fullCalc.LibraryVersionId;

				// Each server and version pair gets its own folder. For example, server 3 and
				// version 42 give ...\Cyredor\Compute\Local\3-42.
				string installationDirectory = Path.Join(
					Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
					"Cyredor", "Compute", "Local", $"{remoteServer.ServerId}-{libraryVersionId}");



				// Both tasks start before either is awaited. Only the metadata task uses the
				// context.
				Task<bool> downloadLibrary = DownloadFunctionService(libraryVersionId, connection, installationDirectory);


				Task<LocalLibraryVersion> metaTask = DownloadMetaData(libraryVersionId, connection, remoteServer, installationDirectory, fullCalc, context);

				Task allTasks = Task.WhenAll(downloadLibrary, metaTask);

				try
				{
					// WhenAll completes only after both tasks finish. If either faulted it throws,
					// and allTasks.Exception then holds the failures.
					await allTasks;

					var localLibraryVersion = await metaTask;


					// The record is matched on the Guid that DownloadMetaData generated or reused,
					// plus the server.
					var llv = context.LocalLibraryVersions.Single(
						v => v.LibraryVersionGuid == localLibraryVersion.LibraryVersionGuid && v.ServerId == localLibraryVersion.ServerId
					);

					if (llv is not null)
					{
						llv.InstallationStatus = 1;
						context.SaveChanges();
					}

					// A StartProcessTimeoutException is only logged. By then the version is
					// already saved as installed, so it is not downloaded again on a later pass.
					_processManager.StartProcess(localLibraryVersion);

					// warmup
					await functionRequest.TryWarmup(localLibraryVersion.LibraryVersion, localLibraryVersion);
				}
				catch (StartProcessTimeoutException e)
				{
					_logger.LogError("start process timeout\n" + e);
					PrintError("caught start process timeout");
				}

				catch (Exception e)
				{
					// A null Exception means both downloads succeeded and the error came from
					// marking, starting or warmup. In that case the files and records are kept and
					// false is returned.
					if (allTasks.Exception == null)
					{
						// Both downloads succeeded; marking, starting or warming up failed.
						PrintError("error after download: " + e);
						_logger.LogError("Error after download: " + e);
						return false;
					}
					else
					{
						
						this.PrintError("error in download: " + allTasks.Exception?.ToString());
						_logger.LogError("Error in downloader: " + allTasks.Exception?.ToString());

						// The folder is deleted before the records, because it may hold a partial
						// extraction.
						if (Directory.Exists(installationDirectory))
						{
							Directory.Delete(installationDirectory, recursive: true);
						}
						
						// rollback in changes
						this.RollBack(context);
						// RollBack first discards unsaved tracked changes. Then any records
						// UploadToDB already saved are deleted. First throws if the library row is
						// absent, and that exception reaches FullDownload's catch.
						LocalModels.Library library = context.Libraries
							.Where(l => l.LibraryId == fullCalc.LibraryVersion.LibraryId && l.ServerId == remoteServer.ServerId)
							.First();
						
						if (context.LibraryVersions.Any(lv => lv.LibraryVersionId == fullCalc.LibraryVersionId && lv.ServerId == remoteServer.ServerId )) {
							LibraryVersion version = context.LibraryVersions
									                        .Where(lv => lv.LibraryVersionId == fullCalc.LibraryVersionId && lv.ServerId == remoteServer.ServerId)
									                        .First();
							
							context.LibraryVersions.Remove(version);
						}
						
						if (context.Calcs.Any(c => c.CalcId == fullCalc.CalcId && c.ServerId == remoteServer.ServerId)) {
							Calc c = context.Calcs
								           .Where(c => c.CalcId == fullCalc.CalcId && c.ServerId == remoteServer.ServerId)
								           .First();
							
							context.Calcs.Remove(c);
						}
						
						if (context.LocalLibraryVersions.Any(llv => llv.LibraryVersionId == fullCalc.LibraryVersionId && llv.ServerId == remoteServer.ServerId)) {
							LocalLibraryVersion llv = context.LocalLibraryVersions
								                          .Where(llv => llv.LibraryVersionId ==
								                                        fullCalc.LibraryVersionId &&
								                                        llv.ServerId == remoteServer.ServerId)
								                          .First();
							
							context.LocalLibraryVersions.Remove(llv);
						}

						// The version removed above is still in the database until
						// SaveChangesAsync runs, so it is counted. For example, a library with
						// versions 7 and 8 gives a count of 2 when 8 is removed, and the library
						// is kept.
						if (context.LibraryVersions.Where(lv => lv.LibraryId == library.LibraryId && lv.ServerId == remoteServer.ServerId).Count() <= 1) {
							Print("deleting library");
							context.Libraries.Remove(library);
						}
						
						
						await context.SaveChangesAsync();
					}
				}


			}

			// The rollback and timeout paths also end here with true. False comes only from a
			// failed calc request or an error after download.
			Print("Lib downloaded finished");

			return true;
		}

		/// <summary>
		/// Asks the server for a download link, then loads the whole archive into memory before
		/// touching the disk.
		/// </summary>
		private async Task<bool> DownloadFunctionService(int libraryVersionId, Connection connection, string installationDirectory)
		{
			var x = await Call.GenericAsync(connection, $"libraryversions/{libraryVersionId}/downloadlink");
			var dr = JsonConvert.DeserializeObject<DownloadLink>(x);

			// Download function library service - executable files for calc
			HttpClient httpClient = _httpClientFactory.CreateClient();
			var s = await httpClient.GetByteArrayAsync(dr.downloadLink);

			const string name = "out.zip";
			string key = Path.Join(installationDirectory, name);
			// if directory exists it will delete the dir. needed to update directory
			if (Directory.Exists(installationDirectory))
			{
				Directory.Delete(installationDirectory, recursive: true);
			}

			// The archive is written into the installation folder and extracted next to itself. It
			// is deleted only after a successful extraction.
			Directory.CreateDirectory(installationDirectory);
			File.WriteAllBytes(key, s);

			Print("1. written zip");

			try
			{
				ZipFile.ExtractToDirectory(key, installationDirectory);
				File.Delete(key);
			}
			catch (IOException)
			{
				// A failed extraction fails the download, which then rolls back.
				this.PrintError("zip err");
				// Rethrowing faults this task, so the catch in Download sees allTasks.Exception
				// and rolls back.
				throw;
			}

			Print("download file task ending");


			return true;
		}

		private async Task<LocalLibraryVersion> DownloadMetaData(int libraryVersionId, Connection connection, RemoteServer remoteServer, string installationDirectory, RemoteModels.Calc fullCalc, ComputeLocalContext context)
		{

			try
			{
				// Single throws when no record or more than one record matches. The empty catch
				// then falls through to build new metadata. An existing record is returned
				// unchanged and nothing new is saved.
				var obj = context.LocalLibraryVersions.Single(v => v.LibraryVersionId == libraryVersionId && v.ServerId == remoteServer.ServerId);
				if (obj is not null)
				{
					return obj;
				}
			}
			catch (Exception)
			{
			}

			var y = await Call.GenericAsync(connection, $"libraryVersions/{libraryVersionId}?fields=calcs,io");
			var libraryVersionRemote = JsonConvert.DeserializeObject<RemoteModels.LibraryVersion>(y);
			Print("2. libraryVersions");

			var x = await Call.GenericAsync(connection, $"libraries/{libraryVersionRemote.LibraryId}");
			Print("2. librariesString");

			var libraryRemote = JsonConvert.DeserializeObject<RemoteModels.Library>(x);
			Print("2. libraries");


			List<Input> inputsList = new();

			// Inputs from every calc of the version are gathered into one list, and each local
			// Calc is built with that full list.
			foreach (var c in libraryVersionRemote.Calcs)
			{
				inputsList.AddRange(c.Inputs.Select(i => new Input(c, i, remoteServer)).ToList());
			}

			LocalModels.Library library;
			// A library is shared by its versions, so an existing row for this server is reused
			// rather than created twice.
			if (context.Libraries.Any(l => l.LibraryId == libraryRemote.LibraryId && l.ServerId == remoteServer.ServerId))
			{
				Print("using already made");
				library = context.Libraries.Where(l => l.LibraryId == libraryRemote.LibraryId && l.ServerId == remoteServer.ServerId).First();
			}
			else
			{
				Print("making new library");
				library = new LocalModels.Library(libraryRemote, remoteServer);
			}


			LocalModels.LibraryVersion libraryVersion = new LocalModels.LibraryVersion(libraryVersionRemote, library, remoteServer);
			LocalModels.Calc[] calcs = libraryVersionRemote.Calcs.Select(c => new LocalModels.Calc(c, libraryVersion, remoteServer, inputsList)).ToArray();

			Print("2. new objs");

			// An unrecognised Framework throws, which faults the metadata task and leads to the
			// rollback path in Download.
			string exeName = libraryVersion.Framework switch
			{
				"5" => "FunctionInvocation-Local-net8.exe",
				"6" => "FunctionInvocation-Local-net10.exe",
				_ => throw new InvalidOperationException("Could not find .exe name for Framework: '" + libraryVersion.Framework + "'")
			};

			// The "N" format gives 32 hex digits without hyphens. The executable path and socket
			// path both sit inside the installation folder.
			LocalLibraryVersion localLibraryVersion = new LocalLibraryVersion
			{
				LibraryVersionGuid = Guid.NewGuid().ToString("N"),
				LibraryVersionId = libraryVersion.LibraryVersionId,
				LibraryVersion = libraryVersion,
				InvokeSocketFile = Path.Join(installationDirectory, "function", "socket.tmp"),
				InvokeProcessRoute = Path.Join(installationDirectory, exeName),
				InstallationDirectory = installationDirectory,
				InstallationStatus = 0, // local status
				ServerId = remoteServer.ServerId,
				RemoteServer = remoteServer
			};

			Print("2. localLibraryVersion created");

			await UploadToDB(library, libraryVersion, calcs, localLibraryVersion, context, inputsList);

			Print("download meta task ending");

			return localLibraryVersion;
		}

		// add library, libraryVersion, Calcs + Inputs, LocalLibraryVersion
		private async Task<bool> UploadToDB(LocalModels.Library library, LocalModels.LibraryVersion libraryVersion, LocalModels.Calc[] calcs, LocalLibraryVersion localLibraryVersion, ComputeLocalContext context, List<Input> inputs)
		{

			// Only the library is checked for an existing row. Inputs, the version, calcs and the
			// local version are always added, and one SaveChanges commits them together.
			if (!context.Libraries.Any(l => l.LibraryId == library.LibraryId && l.ServerId == library.ServerId))
				context.Libraries.Add(library);
			else
				Print("Not adding library");

			context.Inputs.AddRange(inputs);
			context.LibraryVersions.Add(libraryVersion);
			await context.Calcs.AddRangeAsync(calcs);
			context.LocalLibraryVersions.Add(localLibraryVersion);

			// If this save fails, the added entries stay tracked in the context, and RollBack
			// later detaches them.
			context.SaveChanges();

			Print("2. save db changes");

			return true;
		}

		/// <summary>
		/// Undoes unsaved changes in memory only. Modified entries get their original values back,
		/// added entries are detached and deleted entries are restored, so a later save does not
		/// write them.
		/// </summary>
		private void RollBack(ComputeLocalContext context)
		{
			var changedEntries = context.ChangeTracker.Entries().Where(x => x.State != EntityState.Unchanged).ToList();
			foreach (var entry in changedEntries)
			{
				switch (entry.State)
				{
					case EntityState.Modified:
						entry.CurrentValues.SetValues(entry.OriginalValues);
						entry.State = EntityState.Unchanged;
						break;
					case EntityState.Added:
						entry.State = EntityState.Detached;
						break;
					case EntityState.Deleted:
						entry.State = EntityState.Unchanged;
						break;
				}
			}
		}

		private void PrintError(string err)
		{
		}

		private void Print(string err)
		{
		}
	}
}
