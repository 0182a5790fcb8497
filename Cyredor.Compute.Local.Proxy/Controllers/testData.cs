/*
 * Test endpoints for the local proxy, all under the controller's route: liveness strings, writing
 * and reading a JSON file in the working directory, fetching a token, reading and adding database
 * rows through ComputeLocalContext, calling a local process over a Unix domain socket, and
 * clearing tables. Each action works on its own. GetJson needs MakeJson to have written the file
 * first. UdsTest starts a process through IProcessManager before connecting to that process's
 * socket.
 */
using Microsoft.AspNetCore.Mvc;
using Cyredor.Compute.Local.Proxy.Services;
using Cyredor.Compute.Local.Models;
using Microsoft.EntityFrameworkCore;
using Cyredor.Compute.Local.Proxy.Services.Wrappers;
using Cyredor.Compute.Connect;
using Cyredor.Compute.Models;
using System.Net.Sockets;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Mvc.Diagnostics;
using Calc = Cyredor.Compute.Local.Models.Calc;
using LibraryVersion = Cyredor.Compute.Local.Models.LibraryVersion;


namespace Cyredor.Compute.Local.Proxy.Controllers;
/// <summary>
/// controler to test data
/// </summary>


    [ApiController]
    [Route("[controller]")]
    
 public class testData : Controller
 {
     /// <summary>
     /// Injected by the constructor and used by all the database actions here.
     /// </summary>
     private readonly ComputeLocalContext _context;
     /// <summary>
     /// Used only by UdsTest to start the sandboxed process before the socket call.
     /// </summary>
     private readonly IProcessManager _processManager;
 
     private readonly ILogger<testData> _logger;
     
     
 
     //edited constructor to initiliase the context
     public testData(ComputeLocalContext context,IProcessManager processManager, ILogger<testData> logger)
     {
         _context = context;
         _processManager = processManager;
         _logger = logger;
     }
     
     
     
     /// <summary>
     /// method to test update and show the updated proxy is there
     /// </summary>
     /// <returns></returns>
     [HttpGet("updated")]
     public string Updated()
     {
         return "the proxy is updated";
     }
 
     /// <summary>
     /// method to test how to make a json file
     /// </summary>
     [HttpPost("json")]
     public void MakeJson()
     {
         // Writes test.json relative to the process's current working directory, overwriting any
         // earlier file; GetJson reads the same relative path.
         var data = new Data() { Id = "this is the id", Name = "this is the name" };
         var dataToBeSaved = System.Text.Json.JsonSerializer.Serialize(data);
         System.IO.File.WriteAllText("./test.json", dataToBeSaved);
     }
 
     /// <summary>
     /// method to teat how to open the json file
     /// </summary>
     /// <returns></returns>
     [HttpGet("json")]
     public ObjectResult GetJson()
     {
         using StreamReader r = new("test.json");
         // The StreamReader above throws FileNotFoundException when MakeJson has not yet written
         // the file in the working directory.
         string json = r.ReadToEnd();
         // Deserialize returns null when the file holds JSON null, so Ok may carry a null body.
         var data = System.Text.Json.JsonSerializer.Deserialize<Data>(json);
         return Ok(data);
     }
 
     /// <summary>
     /// test method to see the authentication happening
     /// </summary>
     /// <returns></returns>
     [HttpGet("token")]
     public async Task<string> GetToken()
     {
         string clientId = "YOUR_CLIENT_ID";
         string tenantId = "YOUR_TENANT_ID";
         // The token string from AcquireToken is returned as the response body unchanged.
         var token = await AcquireToken.WithIntegratedMicrosoftAsync(clientId, tenantId);
         return token;
     }
 
     /// <summary>
     /// method to check if the proxy is live
     /// </summary>
     /// <returns></returns>
     [HttpGet]
     public string IsAlive()
     {
         // Logged at Debug level, so it shows only when logging is configured to include Debug for
         // this category.
         _logger.LogDebug("Alive");
         return "alive";
     }
     
     
 
     /// <summary>
     /// method to get the calcs from the database
     /// </summary>
     /// <returns></returns>
     [HttpGet("calcs")]
     public async Task<object> GetCalc()
     {
         
         // Eagerly loads the first Calc with its LibraryVersion, that version's Library and its
         // Inputs; FirstAsync throws InvalidOperationException when Calcs is empty, and with no
         // OrderBy the database decides which row is first.
         var calculations = await _context.Calcs.Include(c => c.LibraryVersion.Library).Include(c => c.Inputs).FirstAsync();
         return calculations;
 
     
     }
 
     [HttpGet("remoteServer")]
     public async Task<object> GetRemoteServer()
     {
         // Sorting by ServerId and taking Last gives the server with the highest ServerId; Last
         // throws InvalidOperationException when RemoteServers is empty, and the query runs
         // synchronously despite the async signature.
         var localLibraryVersion = _context.RemoteServers.OrderBy(s => s.ServerId).Last();
         return localLibraryVersion;
     }
 
     
 
     /// <summary>
     /// method to test uds from the servers side
     /// </summary>
     [HttpGet("serviceUdsTest")]
     public string ServiceUdsTest()
     {
         return "working from proxy 2";
     }
 
     [HttpGet("udsTest")]
     public async Task<string> UdsTest()
     {   
         // The sandbox folder name feeds both the executable path and the socket path below, so
         // both point at the same install directory.
         string relativeSandboxPath = "0-0";
         string sandboxPath = $"C:\\Users\\jdoe\\AppData\\Local\\Cyredor\\Compute\\Local\\{relativeSandboxPath}";
             
         // StartProcess is called before the HttpClient is built, so the socket connection is only
         // attempted after it returns.
         _processManager.StartProcess(new LocalLibraryVersion()
         {
             LibraryVersionId = 0,
             InvokeProcessRoute = $"{sandboxPath}\\FunctionInvocation-Local-net6.exe",
             InstallationDirectory = sandboxPath
         });
         
         var socketsHandler = new SocketsHttpHandler()
         {
             ConnectCallback = async (context, token) =>
             {
                 // This callback replaces the handler's TCP connect: every new connection goes to
                 // the socket file under the sandbox's function folder, whatever host and port the
                 // request URI names.
                 var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
                 var endpoint = new UnixDomainSocketEndPoint($"{sandboxPath}\\function\\socket.tmp");
                 await socket.ConnectAsync(endpoint).ConfigureAwait(false);
                 
                 // ownsSocket: true makes disposing the stream close the socket, so the handler's
                 // connection cleanup also releases the socket.
                 return new NetworkStream(socket, ownsSocket: true);
             }
         };
         
         using var httpClient = new HttpClient(socketsHandler);
         var request = new HttpRequestMessage();
         request.Method = HttpMethod.Get;
         // Host and port here only fill the request line and Host header; the connection itself is
         // made by ConnectCallback.
         request.RequestUri = new Uri("http://127.0.0.1:50097/socketTest");
         var response = await httpClient.SendAsync(request).ConfigureAwait(false);
         var responseContent = await response.Content.ReadAsStringAsync();
             
         // The prefix tells this proxy's reply apart from the body returned by the process.
         return "working from proxy 1: " + responseContent;
     }

     //test normal unix socket call
     [HttpGet("unixSocket")]
     public async Task<string> UnixSocketTest()
     {
         // Unlike UdsTest, no process is started here, so something must already be listening on
         // this sandbox's socket file or ConnectAsync throws.
         string sandboxPath = "C:\\Users\\jdoe\\AppData\\Local\\Cyredor\\Compute\\Local\\1-2058";

         var socketsHandler = new SocketsHttpHandler()
         {
             ConnectCallback = async (context, token) =>
             {
                 var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
                 var endpoint = new UnixDomainSocketEndPoint($"{sandboxPath}\\function\\socket.tmp");
                 await socket.ConnectAsync(endpoint).ConfigureAwait(false);

                 return new NetworkStream(socket, ownsSocket: true);
             }
         };

         using var httpClient = new HttpClient(socketsHandler);
         // BaseAddress only lets GetAsync take a relative path; the connection still goes through
         // the socket callback.
         httpClient.BaseAddress = new Uri("http://localhost");
         var response = await httpClient.GetAsync("/alive").ConfigureAwait(false);
         var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

         return responseContent;
     }
             
 
     [HttpPost("remoteServer")]
     public async Task<bool> addRemoteServer()
     {
         // Inserts one RemoteServer with a fixed ServerId and URL; true is returned once
         // SaveChangesAsync completes without throwing.
         var libraryVersion = new RemoteServer()
         {
             ServerId = 1,
             ServerUrl = "https://compute-server.example/"
         };
         await _context.RemoteServers.AddAsync(libraryVersion);
         await _context.SaveChangesAsync();
         return true;
     }
 
 
     [HttpPost]
     public async Task<bool> CompKeyTest()
     {
         // In this method each Calc is only added to the change tracker and SaveChanges is not
         // called, so any exception comes from tracking, where an add throws if an entity with the
         // same key is already tracked.
         var calc = new Calc()
         {
             CalcId = 1,
             ServerId = 1
         };
         await _context.AddAsync(calc);
 
         // Each add has its own try, so a key clash in one case is printed and the next case still
         // runs.
         try
         {
             Console.WriteLine("different calcId, same ServerId, should pass");
             var calc2 = new Calc()
             {
                 CalcId = 2,
                 ServerId = 1,
             };
             await _context.AddAsync(calc2);
             Console.WriteLine("passed");
         }
         catch (Exception ex)
         {
             Console.WriteLine("err: " + ex);
             Console.WriteLine("failed");
         }
 
         try
         {
             Console.WriteLine("same CalcId, same ServerId");
             var calc3 = new Calc()
             {
                 CalcId = 1,
                 ServerId = 1,
             };
             // CalcId 1 with ServerId 1 is already tracked from the first add, so this add clashes
             // whether the key is CalcId alone or both columns.
             await _context.AddAsync(calc3);
             Console.WriteLine("passed");
         }
         catch (Exception ex)
         {
             Console.WriteLine("err: " + ex);
             Console.WriteLine("failed");
         }
 
         try
         {
             Console.WriteLine("same CalcId, different ServerId");
             var calc3 = new Calc()
             {
                 CalcId = 1,
                 ServerId = 2,
             };
             // This differs from the first Calc only in ServerId, so it is tracked as a new entity
             // only when ServerId is part of the key.
             await _context.AddAsync(calc3);
             Console.WriteLine("passed");
         }
         catch (Exception ex)
         {
             Console.WriteLine("err: " + ex);
             Console.WriteLine("failed");
         }
 
         // Returns true whatever the three cases printed.
         return true;
 
     }
 
 
     [HttpDelete]
     public async Task<bool> deleteData()
     {
         // Each DELETE runs in its own try, so a failing statement is printed and the remaining
         // tables are still cleared.
         try
         {
             // ExecuteSqlRawAsync runs the statement immediately; the SaveChangesAsync after it
             // only flushes changes tracked by the context.
             await _context.Database.ExecuteSqlRawAsync("DELETE FROM DownloadQueue;");
             await _context.SaveChangesAsync();
         }
         catch (Exception ex)
         {
             Console.WriteLine(ex);
         }
 
         try
         {
             await _context.Database.ExecuteSqlRawAsync("DELETE FROM Libraries;");
             await _context.SaveChangesAsync();
         }
         catch (Exception ex)
         {
             Console.WriteLine(ex);
         }
 
         try
         {
             await _context.Database.ExecuteSqlRawAsync("DELETE FROM LibraryVersions;");
             await _context.SaveChangesAsync();
         }
         catch (Exception ex)
         {
             Console.WriteLine(ex);
         }
 
 
         try
         {
             await _context.Database.ExecuteSqlRawAsync("DELETE FROM Calcs;");
             await _context.SaveChangesAsync();
         }
         catch (Exception ex)
         {
             Console.WriteLine(ex);
         }
 
 
 
         try
         {
             await _context.Database.ExecuteSqlRawAsync("DELETE FROM LocalLibraryVersions;");
             // Synchronous SaveChanges here, unlike the earlier blocks, with the same effect of
             // flushing tracked changes.
             _context.SaveChanges();
         }
         catch (Exception ex)
         {
             Console.WriteLine(ex);
         }
 
         // True is returned even when every delete failed.
         return true;
     }
 
     
 
     [HttpDelete("all")]
     public async Task<bool> DeleteAllData()
     {
         // RemoteServers is deleted only after deleteData has cleared its tables; errors in either
         // step are printed, not returned.
         await deleteData();
         try
         {
             await _context.Database.ExecuteSqlRawAsync("DELETE FROM RemoteServers;");
             await _context.SaveChangesAsync();
         }
         catch (Exception ex)
         {
             Console.WriteLine(ex);
         }
 
     
         
         
         return true;
     }
 
  
 
 }
