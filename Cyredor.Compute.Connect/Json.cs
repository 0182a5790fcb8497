using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cyredor.Compute.DotNetSdk;

namespace Cyredor.Compute.Connect;

/// <summary>
/// Turns result JSON from the server into plain .NET objects, with no Newtonsoft types left in the
/// output.
/// </summary>
public static class Json
{
    /// <summary>
    ///     Use this in place of JsonConvert.DeserializeObject for results.
    ///     It will deserialize into a DrameZoResult if possible (type metadata in the JSON is not used to pick types).
    ///     Then it will deserialize WITHOUT namespace.
    ///     Then it will deserialize as generic JSON (second pass for JObjects and JArrays).
    /// </summary>
    /// <param name="json">JSON Object from Compute Server</param>
    /// <returns>DrameZoResult or JSON converted to C# Types (<c>Dictionary&lt;string,object></c> or <c>List&lt;object></c>)</returns>
    public static object ParseResultJson(string json)
    {
        // From C#: the target type is given here, "$type" entries in the JSON are not used to create types
        var jsonSerializerNamespace = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None,
        };

        // try from c# (deserialize into DrameZoResult), fails otherwise
        try
        {
            // A JSON array or a plain value at the root makes this throw, and the catch below
            // handles that.
            var drameZoResult = JsonConvert.DeserializeObject<DrameZoResult>(
                json,
                jsonSerializerNamespace
            );

            // JsonConvert can still pass without namespace if the root object is an array or a string
            if (
                drameZoResult == null
                || drameZoResult.DrameZoResultItems == null
                && drameZoResult.Errors == null
                && drameZoResult.Warnings == null
                && drameZoResult.Remarks == null
                && string.IsNullOrEmpty(drameZoResult.DrameZoReport)
                && string.IsNullOrEmpty(drameZoResult.DrameZoReport_HTML)
            )
            {
                // An object that fits none of the result fields is sent to the generic path
                // instead of coming back as an empty result.
                throw new JsonSerializationException("DrameZoResult contains no data");
            }

            // we parsed the result but the values of the result items are not deserialized properly
            // but we can basically parse a json dynamically now
            if (drameZoResult.DrameZoResultItems != null)
            {
                foreach (var rItem in drameZoResult.DrameZoResultItems)
                {
                    if (rItem.Value is JToken token)
                    {
                        // Item values arrive as JTokens because their type is object; they are
                        // turned into dictionaries, lists or primitives here.
                        rItem.Value = ToObject(token);
                    }
                }
            }

            return drameZoResult;
        }

        // this means it's a generic JSON (maybe an array at the top level or a value), second pass for JObject or JArrays
        // need to check for Namespace errors as well as empty results
        catch (Exception e)
        {
            // Only JSON shape errors fall back; any other exception is rethrown unchanged.
            if (e is JsonSerializationException or JsonReaderException)
            {
                try
                {
                    var drameZoJson = JToken.Parse(json);
                    return ToObject(drameZoJson);
                }
                catch (JsonReaderException)
                {
                    // this is most likely a string at the root of the object
                    return json;
                }
            }

            // something went wrong
            throw;
        }
    }

    /// <summary>
    /// Recursive: objects become Dictionary&lt;string, object&gt;, arrays become
    /// List&lt;object&gt;, and anything else becomes the JValue's raw value. Nested values are
    /// converted the same way.
    /// </summary>
    private static object ToObject(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                return token.Children<JProperty>()
                    .ToDictionary(prop => prop.Name, prop => ToObject(prop.Value)); // jobject should translate to a Dictionary<string,object>
            case JTokenType.Array:
                return token.Select(ToObject).ToList(); // and jarray to a List<object>
            default:
                // Every token that is neither an object nor an array is assumed to be a JValue;
                // other token kinds make this cast throw.
                return ((JValue)token)
                    .Value; // actual value
        }
    }
}
