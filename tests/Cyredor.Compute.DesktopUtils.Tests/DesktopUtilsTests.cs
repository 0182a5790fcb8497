/*
 * Tests the desktop utilities against files under a data folder owned by these tests: the Excel
 * services list kept in excel.txt, library version resolution, job search and equality, and HTML
 * and PDF merging. The path comes from StandIn.UseDataHome, and the module initializer creates it
 * before any test runs. Service settings live under Cyredor/Compute inside that folder. Tests that
 * reach library or job data call StandIn.Start first. Parallel runs are off for the assembly, so
 * tests that write the same folder do not interleave.
 */
using System.Runtime.CompilerServices;
using Cyredor.Compute.DesktopUtils.Api;
using Cyredor.Compute.DesktopUtils.Data;
using Cyredor.Compute.DesktopUtils.Services;
using Cyredor.Compute.Tests;
using Newtonsoft.Json;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cyredor.Compute.DesktopUtils.Tests;

public class DesktopUtilsTests
{
    private static readonly string DataHome = StandIn.UseDataHome("desktoputils");
    private static readonly string Settings = Path.Combine(DataHome, "Cyredor", "Compute");

    [ModuleInitializer]
    public static void Init() => Directory.CreateDirectory(DataHome);

    [Fact]
    public void ServicesAreReadAndWrittenAndAMissingOrNullFileGivesNone()
    {
        var services = new ExcelServices();
        // Deleting first makes the missing-file case hold whatever an earlier run left behind; the
        // literal JSON null then covers the second empty case.
        File.Delete(Path.Combine(Settings, "excel.txt"));
        Assert.Empty(services.GetServices());
        File.WriteAllText(Path.Combine(Settings, "excel.txt"), "null");
        Assert.Empty(services.GetServices());
        services.SetServices(new List<Service> { new() { Name = "lib", LibraryId = 14, UserVersion = "latest", Enabled = true } });
        // The list is read back through a new instance, checking what SetServices stored.
        Assert.Equal("lib", Assert.Single(new ExcelServices().GetServices()).Name);
    }

    [Fact]
    public async Task LibraryVersionsAreRefreshedPinnedOrLatest()
    {
        StandIn.Start();
        var services = new ExcelServices();
        var libraries = await services.GetLibrariesAsDictionary();
        var pinned = new Service { LibraryId = 14, UserVersion = "1.0.0" };
        Assert.Equal("1.0.0", (await services.RefreshLibraryVersion(pinned, libraries))!.Version);
        Assert.Equal("1.0.0", pinned.UserVersion);
        var latest = new Service { LibraryId = 14, UserVersion = "Latest" };
        // "Latest" with a capital L still resolves to the newest version, 1.1.0.
        Assert.Equal("1.1.0", (await services.RefreshLibraryVersion(latest, libraries))!.Version);
        var unknownVersion = new Service { LibraryId = 14, UserVersion = "9.9.9" };
        // A version the library lacks falls back to the newest version and rewrites UserVersion to
        // lower-case "latest".
        Assert.Equal("1.1.0", (await services.RefreshLibraryVersion(unknownVersion, libraries))!.Version);
        Assert.Equal("latest", unknownVersion.UserVersion);
        // An unknown library id gives null rather than throwing.
        Assert.Null(await services.RefreshLibraryVersion(new Service { LibraryId = 99, UserVersion = "latest" }, libraries));
    }

    [Fact]
    public async Task JobsAreSearchedAndEqualByJobCode()
    {
        StandIn.Start();
        var jobs = await ADS.GetJobs("1234");
        Assert.Equal(new[] { "12345600", "12345700" }, jobs.Select(j => j.JobCode));
        // Jobs with the same JobCode count as one in a set, even when LastUsed differs.
        Assert.Single(new HashSet<Job> { jobs[0], new Job { JobCode = "12345600", LastUsed = DateTime.Now } });
        // Equality survives a JSON round trip of the set, so Contains finds a job built from its
        // code alone.
        var roundTrip = JsonConvert.DeserializeObject<HashSet<Job>>(JsonConvert.SerializeObject(new HashSet<Job>(jobs)))!;
        Assert.Contains(new Job { JobCode = "12345700" }, roundTrip);
    }

    [Fact]
    public void HtmlBodiesAreCombinedIntoTheTemplate()
    {
        var root = Directory.CreateDirectory(Path.Combine(DataHome, "html")).FullName;
        File.WriteAllText(Path.Combine(root, "a.html"), "<html><body><p>first</p></body></html>");
        File.WriteAllText(Path.Combine(root, "b.html"), "<html><body><p>second</p></body></html>");
        // The first entry is a bare name and the second a full path, and both resolve to .html
        // files under root; the output name "out.htm" is written as out.html.
        HTML.Combine("out.htm", new List<string> { "a", Path.Combine(root, "b.html") }, root);
        var combined = File.ReadAllText(Path.Combine(root, "out.html"));
        // Each source body is wrapped in its own div, in list order.
        Assert.Contains("<div><p>first</p></div><div><p>second</p></div>", combined);
        // A missing source throws an IOException subtype, while an empty root throws a plain
        // Exception.
        Assert.ThrowsAny<IOException>(() => HTML.Combine("out", new List<string> { "missing" }, root));
        Assert.Throws<Exception>(() => HTML.Combine("out", new List<string> { "a" }, ""));
    }

    [Fact]
    public void PdfsAreCombinedPageByPage()
    {
        var folder = Directory.CreateDirectory(Path.Combine(DataHome, "pdf")).FullName;
        foreach (var (name, pages) in new[] { ("one", 1), ("two", 2) })
        {
            var document = new PdfDocument();
            for (int i = 0; i < pages; i++) document.AddPage();
            document.Save(Path.Combine(folder, name + ".pdf"));
        }
        // Both names end up as .pdf files: "one" reads one.pdf and the output all.txt becomes
        // all.pdf, giving 1 + 2 = 3 pages.
        PDF.Combine(Path.Combine(folder, "all.txt"), new List<string> { Path.Combine(folder, "one"), Path.Combine(folder, "two.pdf") });
        Assert.Equal(3, PdfReader.Open(Path.Combine(folder, "all.pdf"), PdfDocumentOpenMode.Import).PageCount);
        Assert.ThrowsAny<IOException>(() => PDF.Combine(Path.Combine(folder, "x"), new List<string> { Path.Combine(folder, "missing") }));
        // Locale parsing trims and ignores case, and an unsupported code such as "fr" falls back
        // to English.
        Assert.Equal(Connect.PDF.Locale.de, PDF.StringToLocale(" DE "));
        Assert.Equal(Connect.PDF.Locale.en, PDF.StringToLocale("fr"));
    }
}
