namespace Cyredor.Compute.Models;

using System.Collections.Generic;
using System;
/// <summary>
/// A changelog entry for a calculation, displayed in the UI
/// </summary>
[Serializable]
public class ChangeLogEntry
{
    /// <summary>
    /// The revision of the changelog entry, e.g. 1.0.0-beta.1
    /// </summary>
    public string Revision { get; set; }

    /// <summary>
    /// The description of said revision, what changed
    /// </summary>
    public string Description { get; set; }
}

internal static class ChangeLogEntryExtensions
{
    /// <summary>
    /// Converts a list of ChangeLogEntry objects to a single string that can be stored in a database
    /// </summary>
     /// <param name="input">List of ChangeLogEntry objects</param>
    /// <returns>A string containing data from all of the ChangeLogEntry objects</returns>
    internal static string ToDelimitedString(this List<ChangeLogEntry> input)
    {
        // Null and empty both store an empty string, so both read back as an empty list.
        if (input == null || input.Count == 0)
        {
            return string.Empty;
        }

        var result = new List<string>();

        foreach (var entry in input)
        {
            // A Revision or Description that itself contains FS or RS would break the round trip
            // on read.
            result.Add(entry.Revision + Constants.FS + entry.Description);
        }

        return string.Join(Constants.RS, result);
    }

    /// <summary>
    /// Converts a string that was stored in the database to a list of ChangeLogEntry objects
    /// </summary>
    /// <param name="input">string</param>
    /// <returns>List of ChangeLogEntry objects</returns>
    internal static List<ChangeLogEntry> FromDelimitedString(this string input)
    {
        var result = new List<ChangeLogEntry>();
        if (string.IsNullOrEmpty(input))
        {
            return result;
        }

        // Splitting drops empty records, so an empty list or stray separators produce no entries.
        foreach (var delimitedString in input.Split(Constants.RS.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
        {
            var pieces = delimitedString.Split(Constants.FS.ToCharArray());
            // Each record needs an FS; a record without one makes pieces[1] throw
            // IndexOutOfRangeException.
            result.Add(new ChangeLogEntry { Revision = pieces[0], Description = pieces[1] });
        }

        return result;
    }
}
