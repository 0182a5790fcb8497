/*
 * Tests Json.ParseResultJson, CalcRecord.ParseOutput, FileNameController, FileParam and
 * LibraryVersion.Version without any server. JSON holding DrameZoResultItems becomes a
 * DrameZoResult. Other JSON becomes plain lists, dictionaries or values, and text that is not JSON
 * comes back as the same string.
 */
using Cyredor.Compute.Connect.Internal;
using Cyredor.Compute.DotNetSdk;
using Cyredor.Compute.DotNetSdk.FileIO.Internal;
using Cyredor.Compute.Models;
using Xunit;

namespace Cyredor.Compute.Connect.Tests;

public class ParsingTests
{
    [Fact]
    public void ParseResultJsonReadsResultsAndFallsBackToPlainJson()
    {
        // Values nested in an item become Dictionary<string, object> and List<object>, with whole
        // numbers read as long (1L).
        var result = Assert.IsType<DrameZoResult>(Json.ParseResultJson("{\"DrameZoResultItems\":[{\"Symbol\":\"a\",\"Value\":{\"k\":[1,2]}}],\"Errors\":[\"e\"]}"));
        var value = Assert.IsType<Dictionary<string, object>>(result.DrameZoResultItems[0].Value);
        Assert.Equal(new List<object> { 1L, 2L }, value["k"]);
        // A mixed array keeps each element's kind: 1 becomes a long and "b" stays a string.
        Assert.Equal(new List<object> { 1L, "b" }, Json.ParseResultJson("[1,\"b\"]"));
        Assert.Equal(new Dictionary<string, object> { ["other"] = true }, Json.ParseResultJson("{\"other\":true}"));
        Assert.Equal("not json", Json.ParseResultJson("not json"));
    }

    [Fact]
    public void CalcRecordParseOutputHandlesBatchSingleAndGenericOutput()
    {
        // Output that is an array of results gives one DrameZoResult per element.
        var batch = new CalcRecord { Output = "[{\"DrameZoResultItems\":[]},{\"DrameZoResultItems\":[]}]" }.ParseOutput();
        Assert.Equal(2, batch.Count);
        Assert.All(batch, r => Assert.IsType<DrameZoResult>(r));
        Assert.IsType<DrameZoResult>(Assert.Single(new CalcRecord { Output = "{\"DrameZoResultItems\":[]}" }.ParseOutput()));
        // Plain output is also wrapped in a list: an array gives its elements, and a bare 5 gives
        // a list of one.
        Assert.Equal(new List<object> { 1L, 2L }, new CalcRecord { Output = "[1,2]" }.ParseOutput());
        Assert.Equal(new List<object> { 5L }, new CalcRecord { Output = "5" }.ParseOutput());
    }

    [Fact]
    public void FileNamesAreMadeUniqueAndKeepTheirFileType()
    {
        // One controller remembers the names it has handed out. "a" with extension ".txt" clashes
        // with the earlier "a.txt" and gets "(1)". Suffix "_x" then gives "a_x(2).txt": the suffix
        // goes before the count, and the count carries on from the earlier "a" names.
        var controller = new FileNameController();
        Assert.Equal("a.txt", controller.GetFileName("a.txt"));
        Assert.Equal("a(1).txt", controller.GetFileName("a", extension: ".txt"));
        Assert.Equal("a_x(2).txt", controller.GetFileName("a.txt", "_x"));
        Assert.Equal("a.txt", new FileNameController(false).GetFileName("a.txt"));
        Assert.Equal("noext", controller.GetFileName("noext"));
        Assert.Equal("b.TXT", controller.GetFileName("b.TXT"));

        // FileType is the extension with its case kept, or "" when there is none. An empty first
        // or second argument throws ArgumentNullException.
        Assert.Equal(".pdf", new FileParam("r.pdf", "f").FileType);
        Assert.Throws<ArgumentNullException>(() => new FileParam("", "f"));
        Assert.Throws<ArgumentNullException>(() => new FileParam("r.pdf", ""));
        Assert.Equal(".PDF", new FileParam("r.PDF", "f").FileType);
        Assert.Equal("", new FileParam("r", "f").FileType);
        Assert.Empty(new DotNetSdk.FileIO.ComputeFile(Array.Empty<byte>(), "empty.txt").GetLines());
    }

    [Fact]
    public void VersionStringsHaveADashOnlyBeforeASuffix()
    {
        // With an empty suffix the version string is just "1.2.3", with no dash.
        Assert.Equal("1.2.3", new LibraryVersion(1, 2, 3, "", "", 1, "").Version);
    }
}
