// Stand-in for the remote compute API's catalogue: fills 012's ComputeContext from calculation
// libraries written with 014's attributes. Each distinct [Revision] in a library is one library
// version, holding the calcs as they stood at that revision. A library's calc samples are data
// beside it: <assembly name>.samples.json, samples by calc name, their inputs by name.
using System.Globalization;
using System.Reflection;
using Cyredor.Compute.DotNetSdk.Attributes;
using Cyredor.Compute.DotNetSdk.FileIO.Interfaces;
using Cyredor.Compute.Models;
using Newtonsoft.Json;

namespace Cyredor.Compute.Stubs.ComputeApi;

public static class Catalog
{
    /// <summary>The calc methods by Calc.Fullname.</summary>
    public static readonly Dictionary<string, MethodInfo> Methods = new();

    public static void Fill(ComputeContext db, int libraryId, string path)
    {
        var assembly = Assembly.LoadFrom(Path.GetFullPath(path));
        var name = assembly.GetName().Name!;
        var methods = assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
            .Where(m => m.GetCustomAttribute<CalculationAttribute>() != null).ToList();
        foreach (var m in methods) Methods[FullName(m)] = m;

        var samplesPath = Path.ChangeExtension(path, ".samples.json");
        var samples = File.Exists(samplesPath) ? JsonConvert.DeserializeObject<Dictionary<string, List<Sample>>>(File.ReadAllText(samplesPath))! : new();
        var library = new Library { LibraryId = libraryId, Name = name, Slug = name.ToLowerInvariant(), Assembly = Path.GetFileName(path), UserId = 1 };
        db.Libraries.Add(library);
        var versions = methods.SelectMany(m => m.GetCustomAttributes<RevisionAttribute>()).Select(Version).Distinct().Order();
        foreach (var v in versions)
        {
            var libraryVersion = new LibraryVersion(v.ToString(), $"{name} {v}", 1, path)
            {
                Library = library, LibraryStatusId = 1, LibraryVersionPublishingStatusId = 1, LibraryVersionStatusId = 1, Framework = "6", OS = "windows", LocalStatus = 1
            };
            db.LibraryVersions.Add(libraryVersion);
            foreach (var m in methods)
            {
                var revisions = m.GetCustomAttributes<RevisionAttribute>().Where(r => Version(r) <= v).OrderBy(Version).ToList();
                if (revisions.Count == 0) continue;
                var calc = db.Calcs.Add(MakeCalc(m, revisions, libraryVersion, library.Slug)).Entity;
                foreach (var sample in samples.GetValueOrDefault(calc.Name) ?? new())
                {
                    db.CalcSamples.Add(new CalcSample
                    {
                        Calc = calc, Title = sample.Title, Description = sample.Description,
                        CalcSampleInputs = sample.Inputs.Select(i => new CalcSampleInput { Name = i.Key, Value = i.Value }).ToList(),
                    });
                }
            }
        }
        db.SaveChanges();
    }

    private record Sample(string Title, string Description, Dictionary<string, string> Inputs);

    public static string FullName(MethodInfo m) => $"{m.DeclaringType!.FullName}.{m.Name}";

    private static Version Version(RevisionAttribute r) => new(r.Major, r.Minor, r.Patch);

    private static Calc MakeCalc(MethodInfo m, List<RevisionAttribute> revisions, LibraryVersion libraryVersion, string slug)
    {
        var attribute = m.GetCustomAttribute<CalculationAttribute>()!;
        var latest = Version(revisions.Last());
        var inputs = m.GetParameters().Select(p => (p, a: p.GetCustomAttribute<InputAttribute>())).Where(x => x.a != null).ToList();
        var outputs = m.GetCustomAttributes<OutputAttribute>().ToList();
        return new Calc
        {
            Name = attribute.Title,
            Description = attribute.Description,
            AuthorEmail = attribute.AuthorEmail,
            LevelOfReviewId = (int)attribute.LOR,
            LevelOfReview = attribute.LOR.ToString(),
            Fullname = FullName(m),
            Api = $"{slug}_{m.DeclaringType!.Name}_{m.Name}".ToLowerInvariant(),
            IsStatic = true,
            PersistentCalcID = m.GetCustomAttribute<PersistentCalcIDAttribute>()?.PersistentCalcID,
            Version = latest.ToString(), Revision = latest.ToString(), Major = latest.Major, Minor = latest.Minor, Patch = latest.Build,
            Revisions = revisions.Select(r => Version(r).ToString()).ToList(),
            ChangeLog = revisions.Select(r => new ChangeLogEntry { Revision = Version(r).ToString(), Description = r.Changelog }).ToList(),
            Tags = m.GetCustomAttributes<TagAttribute>().Select(t => t.Tag).ToList(),
            LibraryVersion = libraryVersion,
            HasFileOutputs = outputs.Any(o => o is FileOutputAttribute),
            Inputs = inputs.Select((x, i) => new Input
            {
                Name = x.a!.Name ?? x.p.Name!, Description = x.a.Description, Units = x.a.Units, Latex = x.a.LaTeX, Index = i, VariableName = x.p.Name!,
                Type = x.p.ParameterType.FullName,
                IsFile = typeof(IBaseComputeFile).IsAssignableFrom(x.p.ParameterType),
                FileTypes = (x.a as FileInputAttribute)?.FileTypes?.ToList() ?? new List<string>(),
                Values = x.p.ParameterType.IsEnum ? Enum.GetNames(x.p.ParameterType).ToList() : new List<string>(),
                IsOptional = x.p.HasDefaultValue,
                DefaultValue = x.p.HasDefaultValue ? Convert.ToString(x.p.DefaultValue, CultureInfo.InvariantCulture) : null,
            }).ToList(),
            Outputs = outputs.Select((o, i) => new Output
            {
                Name = o.Name, Description = o.Description, Units = o.Units, Latex = o.LaTeX, Index = i, Type = o.Type?.FullName,
                IsFile = o is FileOutputAttribute, FileType = (o as FileOutputAttribute)?.FileType,
            }).ToList(),
        };
    }
}
