/*
 * Shared helpers that turn JSON into plain dictionaries and lists, normalise file paths and write
 * files one at a time within the process.
 */
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cyredor.Compute.DesktopUtils;

public static class Helpers
{
    private static ReaderWriterLockSlim _readWriteLock = new ReaderWriterLockSlim();

    public static object Deserialize(string json)
    {
        return ToObject(JToken.Parse(json));
    }

    /// <summary>
    /// Recurses through the token: objects become Dictionary&lt;string, object&gt;, arrays become
    /// List&lt;object&gt;, and anything else becomes its raw value. So {"a":[1,"x"]} gives a
    /// dictionary whose a entry is a list holding 1 (as a long) and "x".
    /// </summary>
    private static object ToObject(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                return token.Children<JProperty>()
                    .ToDictionary(prop => prop.Name,
                        prop => ToObject(prop.Value));

            case JTokenType.Array:
                return token.Select(ToObject).ToList();

            default:
                return ((JValue)token).Value;
        }
    }

    /// <summary>
    /// Replaces any existing extension, so report.txt becomes report.html, and adds one when there
    /// is none.
    /// </summary>
    public static string AddPathEnding(string path, string ending)
    {
        return Path.ChangeExtension(path, ending);
    }

    public static string ValidPath(string path, string desiredExtension, string root)
    {
        string processed = AddPathEnding(path, desiredExtension);
        if (!Path.IsPathRooted(processed))
        {
            if (string.IsNullOrEmpty(root))
            {
                throw new Exception("Filepath is not valid. This may be because a relative filepath is used, but the root cannot be determined e.g. Excel file has not yet been saved.");
            }

            // A relative path such as out/r with root C:\work becomes C:\work\out\r.html, and
            // GetFullPath also resolves .. segments.
            processed = Path.Combine(root, processed);
            processed = Path.GetFullPath(processed);
        }

        return processed;
    }

    public static void SafeWriteAllText(string filepath, string contents)
    {
        _readWriteLock.EnterWriteLock();
        try
        {
            File.WriteAllText(filepath, contents);
        }
        finally
        {
            _readWriteLock.ExitWriteLock();
        }
    }
}
