// Stand-in for the outside world of the product, which can't be had here: the remote compute API
// (routes under /api/), the sign-in token endpoint (client credentials), the PDF service (/pdf)
// and the Data Lake file storage (/Input/..., /Output/...). HTTPS on 127.0.0.1 with a self-signed
// certificate for localhost, written out as PEM (cert.pem) for SSL_CERT_FILE. Start:
//   dotnet run --project stubs/ComputeApi -- --port 5443 --data <folder> [--cert <folder for the PEM files>]
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Cyredor.Compute.Models;
using Cyredor.Compute.Stubs.ComputeApi;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var builder = WebApplication.CreateBuilder(args);
var port = int.Parse(builder.Configuration["port"] ?? "5443");
var data = Path.GetFullPath(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data"));
Directory.CreateDirectory(data);
var address = $"https://localhost:{port}/";
var storage = Path.Combine(data, "storage");

// A self-signed certificate for localhost, made on first start and written out as PEM.
var certFolder = Path.GetFullPath(builder.Configuration["cert"] ?? data);
Directory.CreateDirectory(certFolder);
var certPath = Path.Combine(certFolder, "cert.pem");
var keyPath = Path.Combine(certFolder, "key.pem");
if (!File.Exists(certPath) || !File.Exists(keyPath))
{
    using var rsa = RSA.Create(2048);
    var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    names.AddDnsName("localhost");
    names.AddIpAddress(IPAddress.Loopback);
    request.CertificateExtensions.Add(names.Build());
    request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
    using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
    File.WriteAllText(keyPath, rsa.ExportRSAPrivateKeyPem());
    File.WriteAllText(certPath, cert.ExportCertificatePem());
}
var certificate = X509Certificate2.CreateFromPemFile(certPath, keyPath);
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, o => o.UseHttps(certificate)));

var dbPath = Path.Combine(data, "compute.db");
builder.Services.AddDbContext<ComputeContext>(o => o.UseSqlite($"Data Source={dbPath}"));
var app = builder.Build();

// The catalogue is made anew at every start from the libraries named in the settings
// ("libraries:<id>" = path to the assembly), by default the sample library as library 14.
using (var scope = app.Services.CreateScope())
{
    var db = scope.ServiceProvider.GetRequiredService<ComputeContext>();
    db.Database.EnsureDeleted();
    db.Database.EnsureCreated();
    var libraries = app.Configuration.GetSection("libraries").GetChildren().ToDictionary(c => int.Parse(c.Key), c => c.Value!);
    if (libraries.Count == 0) libraries[14] = Path.Combine(AppContext.BaseDirectory, "Cyredor.Compute.SampleLibrary.dll");
    foreach (var (id, path) in libraries) Catalog.Fill(db, id, path);
}

var json = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
IResult Json(object? value) => value == null ? Results.NotFound() : Results.Content(JsonConvert.SerializeObject(value, json), "application/json");
var runner = new Runner(storage, address);

// Sign-in: the client-credential token request. The client id and secret it accepts are
// COMPUTE_CLIENTID / COMPUTE_CLIENTSECRET from its own environment or command line.
var tokens = new ConcurrentDictionary<string, bool>();
// Unlike the Microsoft identity platform token endpoint, which returns a signed JWT that expires
// after the stated lifetime and requires a scope for client credentials, this stub ignores the
// tenant segment and any scope. It returns a random hex string that is never removed from the
// token set, so the token stays valid until the stub stops even though expires_in says 3600.
app.MapPost("/{tenant}/oauth2/v2.0/token", (HttpRequest request) =>
{
    var form = request.Form;
    if (form["grant_type"] != "client_credentials" || form["client_id"] != app.Configuration["COMPUTE_CLIENTID"]
        || string.IsNullOrEmpty(form["client_secret"]) || form["client_secret"] != app.Configuration["COMPUTE_CLIENTSECRET"])
        return Results.Json(new { error = "invalid_client", error_description = "Unknown client or wrong secret" }, statusCode: 401);
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    tokens[token] = true;
    return Results.Json(new { token_type = "Bearer", expires_in = 3600, ext_expires_in = 3600, access_token = token });
});

// The API and the PDF service refuse a request without a token issued above.
app.Use(async (context, next) =>
{
    var path = context.Request.Path;
    if (path.StartsWithSegments("/api") || path.StartsWithSegments("/pdf"))
    {
        var header = context.Request.Headers.Authorization.ToString();
        var space = header.IndexOf(' ');
        if (space < 0 || !tokens.ContainsKey(header[(space + 1)..]))
        {
            context.Response.StatusCode = 401;
            await context.Response.WriteAsync("No valid token");
            return;
        }
    }
    await next();
});

var api = app.MapGroup("/api");

api.MapGet("/users", (ComputeContext db) => Json(db.Users.ToList()));
api.MapGet("/users/{email}", (ComputeContext db, string email) => Json(db.Users.FirstOrDefault(u => u.Username == email)));

IQueryable<LibraryVersion> Newest(IQueryable<LibraryVersion> q) => q.OrderByDescending(v => v.Major).ThenByDescending(v => v.Minor).ThenByDescending(v => v.Patch);
IQueryable<Calc> NewestCalcs(IQueryable<Calc> q) => q.OrderByDescending(c => c.LibraryVersion.Major).ThenByDescending(c => c.LibraryVersion.Minor).ThenByDescending(c => c.LibraryVersion.Patch);
// A library version asked for without fields comes whole: with its library, calcs and their io.
IQueryable<LibraryVersion> Versions(ComputeContext db, string? fields)
{
    var f = (fields ?? "library,calcs,io").Split(',');
    IQueryable<LibraryVersion> q = db.LibraryVersions;
    if (f.Contains("library")) q = q.Include(v => v.Library);
    if (f.Contains("calcs")) q = q.Include(v => v.Calcs);
    if (f.Contains("calcs") && f.Contains("io")) q = q.Include(v => v.Calcs).ThenInclude(c => c.Inputs.OrderBy(i => i.Index)).Include(v => v.Calcs).ThenInclude(c => c.Outputs.OrderBy(o => o.Index));
    return q;
}
IQueryable<Calc> Calcs(ComputeContext db, string? fields)
{
    var f = (fields ?? "").Split(',');
    IQueryable<Calc> q = db.Calcs;
    if (f.Contains("io")) q = q.Include(c => c.Inputs.OrderBy(i => i.Index)).Include(c => c.Outputs.OrderBy(o => o.Index));
    if (f.Contains("libraryVersion")) q = q.Include(c => c.LibraryVersion);
    return q;
}

api.MapGet("/libraries", (ComputeContext db, string? fields) =>
{
    var libraries = db.Libraries.ToList();
    if (fields == "libraryversion")
        foreach (var library in libraries)
            library.LibraryVersions = Newest(db.LibraryVersions.Where(v => v.LibraryId == library.LibraryId && !v.IsPrerelease)).Take(1).ToList();
    return Json(libraries);
});
api.MapGet("/libraries/{id:int}", (ComputeContext db, int id) => Json(db.Libraries.Find(id)));

api.MapGet("/libraryversions", (ComputeContext db, int libraryid, int limit, bool prerelease, int status, string? fields) =>
{
    var q = Newest(Versions(db, fields).Where(v => v.LibraryId == libraryid && v.LibraryVersionPublishingStatusId == status && (prerelease || !v.IsPrerelease)));
    return Json((limit > 0 ? q.Take(limit) : q).ToList());
});
api.MapGet("/libraryversions/{id:int}", (ComputeContext db, int id, string? fields) => Json(Versions(db, fields).FirstOrDefault(v => v.LibraryVersionId == id)));
api.MapGet("/libraryversions/byVersionString", (ComputeContext db, int libraryId, string versionString, string? fields) =>
    Json(Versions(db, fields).FirstOrDefault(v => v.LibraryId == libraryId && v.Version == versionString)));
async Task<JObject> Body(HttpRequest request) => JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync());
api.MapPost("/libraryversions/trywarmup", async (ComputeContext db, HttpRequest request) =>
{
    var body = await Body(request);
    bool known = body["calcId"] != null ? db.Calcs.Find((int)body["calcId"]!) != null
        : body["libraryVersionId"] != null && db.LibraryVersions.Find((int)body["libraryVersionId"]!) != null;
    return known ? Results.Ok() : Results.NotFound();
});

// The installable package of a library version, as the proxy's Downloader unpacks it: the
// library's assemblies, a function/ folder, and at the top the function host named after
// Framework (a Windows program, run only in the proxy's sandbox: an empty placeholder here).
api.MapGet("/libraryversions/{id:int}/downloadlink", (ComputeContext db, int id) =>
    db.LibraryVersions.Find(id) == null ? Results.NotFound() : Json(new { libraryVersionId = id, downloadLink = $"{address}downloads/{id}.zip" }));
app.MapGet("/downloads/{id:int}.zip", (ComputeContext db, int id) =>
{
    var version = db.LibraryVersions.Find(id);
    if (version == null) return Results.NotFound();
    var stream = new MemoryStream();
    using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
    {
        var folder = Path.GetDirectoryName(Path.GetFullPath(version.PublishLocation))!;
        foreach (var dll in new[] { Path.GetFileName(version.PublishLocation), "Cyredor.Compute.DotNetSdk.dll" })
            zip.CreateEntryFromFile(Path.Combine(folder, dll), dll);
        zip.CreateEntry("function/");
        zip.CreateEntry(version.Framework == "5" ? "FunctionInvocation-Local-net8.exe" : "FunctionInvocation-Local-net10.exe");
    }
    return Results.File(stream.ToArray(), "application/zip");
});

api.MapGet("/calcs/{id:int}", (ComputeContext db, int id, string? fields) => Json(Calcs(db, fields).FirstOrDefault(c => c.CalcId == id)));
api.MapGet("/calcs", (ComputeContext db, int libraryVersionId, int limit, string? fields) =>
{
    var q = Calcs(db, fields).Where(c => c.LibraryVersionId == libraryVersionId).OrderBy(c => c.CalcId);
    return Json((limit > 0 ? q.Take(limit) : q).ToList());
});
api.MapGet("/calcs/bypersistentcalcid", (ComputeContext db, string persistentCalcId, bool latest, string? fields, int? major, int? minor, int? patch, int? limit) =>
{
    var q = NewestCalcs(Calcs(db, fields).Where(c => c.PersistentCalcID == persistentCalcId
        && (major == null || c.Major == major) && (minor == null || c.Minor == minor) && (patch == null || c.Patch == patch)));
    return Json((latest ? q.Take(1) : limit > 0 ? q.Take(limit.Value) : q).ToList());
});
api.MapGet("/calcs/byapi", (ComputeContext db, string api, int limit) =>
    Json(db.Calcs.Where(c => c.Api == api).OrderByDescending(c => c.CalcId).Take(limit > 0 ? limit : 10).ToList()));
api.MapGet("/calcs/{id:int}/versions", (ComputeContext db, int id, int limit, bool prerelease) =>
{
    var calc = db.Calcs.Find(id);
    if (calc == null) return Results.NotFound();
    var q = NewestCalcs(db.Calcs.Where(c => c.PersistentCalcID == calc.PersistentCalcID && (prerelease || !c.LibraryVersion.IsPrerelease)));
    return Json((limit > 0 ? q.Take(limit) : q).ToList());
});
api.MapPost("/calcs/rawusage", async (ComputeContext db, HttpRequest request) =>
{
    var usage = await Body(request);
    if (db.Calcs.Find((int)usage["CalcId"]!) == null) return Results.NotFound();
    db.CalcRecords.Add(new CalcRecord
    {
        CalcId = (int)usage["CalcId"]!, Count = (int?)usage["Count"] ?? 1, JobNumber = (string?)usage["JobNumber"] ?? "",
        Client = ClientNamed(db, (string?)usage["ClientName"]), UserId = 1, Body = "", Output = "",
        Date = (DateTime?)usage["Date"] ?? DateTime.UtcNow,
    });
    db.SaveChanges();
    return Results.Ok();
});
api.MapGet("/calcSamples", (ComputeContext db, int calcId) => Json(db.Set<CalcSample>().Include(s => s.CalcSampleInputs).Where(s => s.CalcId == calcId).ToList()));

Client ClientNamed(ComputeContext db, string? name)
{
    name = string.IsNullOrEmpty(name) ? "unknown" : name;
    return db.Clients.FirstOrDefault(c => c.Name == name) ?? db.Clients.Add(new Client { Name = name }).Entity;
}
async Task<IResult> RunCalc(ComputeContext db, HttpRequest request, Calc? calc, string? jobNumber, bool isBatch, string? client, string? resultType)
{
    if (calc == null) return Results.NotFound("No such calc");
    var body = await new StreamReader(request.Body).ReadToEndAsync();
    string output;
    try
    {
        output = runner.Run(Catalog.Methods[calc.Fullname], string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body), isBatch,
            withReport: resultType == "full");
    }
    catch (Exception e) when (e is ArgumentException or JsonException or FormatException or InvalidCastException or IOException)
    {
        return Results.BadRequest(e.Message);
    }
    var record = new CalcRecord { CalcId = calc.CalcId, Body = body, Output = output, JobNumber = jobNumber ?? "", Client = ClientNamed(db, client), UserId = 1 };
    db.CalcRecords.Add(record);
    await db.SaveChangesAsync();
    record.Client = null!;
    return Json(record);
}
api.MapPost("/calcrecords", (ComputeContext db, HttpRequest request, int calcId, string? jobNumber, bool isBatch, string? client, string? resultType) =>
    RunCalc(db, request, db.Calcs.Find(calcId), jobNumber, isBatch, client, resultType));
api.MapPost("/calcrecords/bypersistentcalcid", (ComputeContext db, HttpRequest request, string persistentcalcid, int major, int minor, int patch, string? jobNumber, bool isBatch, string? client, string? resultType) =>
    RunCalc(db, request, NewestCalcs(db.Calcs.Where(c => c.PersistentCalcID == persistentcalcid && (major < 0 || c.Major == major) && (minor < 0 || c.Minor == minor) && (patch < 0 || c.Patch == patch))).FirstOrDefault(),
        jobNumber, isBatch, client, resultType));

// The job directory search (003's ADS.GetJobs) over the job codes in jobs.json.
var jobs = JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "jobs.json")))!;
api.MapGet("/jobs", (string? search) => Json(jobs.Where(j => j.Contains(search ?? "", StringComparison.OrdinalIgnoreCase)).Select(j => new { JobCode = j }).ToList()));

// File storage: a folder to upload a calc's file inputs into, the Data Lake requests the Azure
// SDK makes on it (create, append, flush), and downloads of file outputs.
api.MapGet("/calcrecords/InputUploadLink", () =>
    Json(new { containerType = "Input", folderName = Guid.NewGuid().ToString("N"), sasUri = $"{address}?sv=stand-in&sig={Guid.NewGuid():N}" }));
string StoragePath(string container, string path)
{
    var full = Path.GetFullPath(Path.Combine(storage, container, path));
    return full.StartsWith(Path.Combine(storage, container) + Path.DirectorySeparatorChar) ? full : throw new BadHttpRequestException("Bad path");
}
// Azure Data Lake Storage checks the SAS signature in the query string, uses the resource
// parameter to create either a file or a directory, and makes appended bytes readable only after a
// flush. This stub checks no signature. Every PUT makes an empty file whatever its resource
// parameter. An append writes straight into the file, so its bytes can be read at once. A flush,
// or any other PATCH action, changes nothing and just returns 200.
app.MapMethods("/{container:regex(^(Input|Output)$)}/{**path}", new[] { "PUT", "PATCH" }, async (HttpRequest request, HttpResponse response, string container, string path, string? action, long? position) =>
{
    var file = StoragePath(container, path);
    Directory.CreateDirectory(Path.GetDirectoryName(file)!);
    if (request.Method == "PUT") File.WriteAllBytes(file, Array.Empty<byte>());
    else if (action == "append")
    {
        await using var stream = new FileStream(file, FileMode.OpenOrCreate);
        stream.Position = position ?? stream.Length;
        await request.Body.CopyToAsync(stream);
    }
    response.Headers.ETag = $"\"{DateTime.UtcNow.Ticks}\"";
    response.Headers.LastModified = DateTime.UtcNow.ToString("R");
    return Results.StatusCode(request.Method == "PUT" ? 201 : action == "append" ? 202 : 200);
});
app.MapGet("/{container:regex(^(Input|Output)$)}/{**path}", (string container, string path) =>
{
    var file = StoragePath(container, path);
    return File.Exists(file) ? Results.File(File.ReadAllBytes(file), "application/octet-stream") : Results.NotFound();
});

// The PDF service: a PDF built from the posted header fields and the report's text.
app.MapPost("/pdf", async (HttpRequest request) => Results.File(Pdf.Make(await Body(request)), "application/pdf"));

app.Run();
