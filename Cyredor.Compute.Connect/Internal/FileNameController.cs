/*
 * Produces file names that stay distinct within one controller. FileName splits a requested name
 * into base and extension, counts earlier names with the same pair, and formats the result.
 * FileNameController keeps the names already issued. FileIO builds one controller per upload, so
 * numbering restarts with each upload.
 */
using System.Text.RegularExpressions;

namespace Cyredor.Compute.Connect.Internal;

internal class FileName
{
    /// <summary>
    /// The extension is the last dot and the letters and digits after it: "a.TXT" gives ".TXT",
    /// "a.tar1" gives ".tar1", and a name without one has an empty extension.
    /// </summary>
    private readonly string FileTypeRegex = @"^(.*?)(\.[A-Za-z0-9]*)?$";
    public string Extension;
    public string Name;
    public int Repeat;
    public string Suffix;

    public FileName(string fileName, List<FileName> existingFileNames, string? suffix = null)
    {
        var fileNameMatch = Regex.Match(fileName, FileTypeRegex);

        if (!fileNameMatch.Success)
        {
            throw new Exception("Could not find file type in fileName");
        }

        Name = fileNameMatch.Groups[1].Value;
        Extension = fileNameMatch.Groups[2].Value;
        // Counts issued names with the same base and extension, case-sensitively and ignoring
        // suffix: a third "report.pdf" finds two matches and gets Repeat 2.
        Repeat = existingFileNames.Where(f => Equals(f)).Count();
        Suffix = suffix;
    }

    public override bool Equals(object obj)
    {
        var other = obj as FileName;

        return other != null && Name == other.Name && Extension == other.Extension;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public override string ToString()
    {
        var outString = new System.Text.StringBuilder(Name);
        if (!string.IsNullOrEmpty(Suffix))
        {
            outString.Append(Suffix);
        }
        if (Repeat != 0)
        {
            // Output order is base, suffix, repeat, extension: "report" with suffix "_v", Repeat 1
            // and ".pdf" gives "report_v(1).pdf".
            outString.Append($"({Repeat})");
        }
        outString.Append(Extension);

        return outString.ToString();
    }
}

public class FileNameController
{
    private readonly List<FileName> ExistingFileNames = new();
    private readonly bool RequireUniqueNames = true;

    public FileNameController(bool requireUniqueNames = true)
    {
        RequireUniqueNames = requireUniqueNames;
    }

    public string GetFileName(string fileName, string? suffix = null)
    {
        var newFileName = new FileName(fileName, ExistingFileNames, suffix);

        // When uniqueness is off nothing is recorded, so every Repeat stays 0 and identical names
        // come back unchanged.
        if (RequireUniqueNames)
        {
            ExistingFileNames.Add(newFileName);
        }

        return newFileName.ToString();
    }

    public string GetFileName(string fileName, string extension, string? suffix = null)
    {
        // The extension is appended before parsing, so it needs its leading dot: ("data", ".csv")
        // gives "data.csv", but ("data", "csv") gives "datacsv" with no extension.
        var newFileName = new FileName(fileName + extension, ExistingFileNames, suffix);

        if (RequireUniqueNames)
        {
            ExistingFileNames.Add(newFileName);
        }

        return newFileName.ToString();
    }
}
