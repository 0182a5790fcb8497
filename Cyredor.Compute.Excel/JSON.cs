/*
 * Worksheet functions that turn JSON text into cell values and cells back into JSON text. The
 * readers parse with Newtonsoft and pick an item, a value or a key list, passing values through
 * Helpers.ParseResult so nested structures come back as JSON text; malformed JSON and bad keys or
 * positions come back as message text. The writers serialize each cell through
 * JsonSerializeObject, which throws on bad cells and can embed text that already parses as a JSON
 * object or array without quoting it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ExcelDna.Integration;
using System;
using System.Collections.Generic;
using Cyredor.Compute.Models;
using Excel = Microsoft.Office.Interop.Excel;
using System.Linq;
using System.Text;
using Cyredor.Compute.Excel.Extensions;

namespace Cyredor.Compute.Excel
{
    public class JSON
    {
        [ExcelFunction(
            Name = "DrameZo.JSON.ExpandJsonListToRange",
            Description = "Expands a JSON list into a range of cells"
            )]
        public static object[,] ExpandJsonListToRange(
            [ExcelArgument(Description = "JSON list")] string jsonList,
            [ExcelArgument(Description = "(Optional, default = FALSE) If 'TRUE' will expand into columns. If 'FALSE' will expand into rows.")] Boolean asColumns = false
            )
        {
            List<Object> items = null;
            try
            {
                // Input that parses but is not a list, such as a JSON object, throws
                // JsonSerializationException.
                items = JsonConvert.DeserializeObject<List<Object>>(jsonList);
            }
            catch (Exception e) when (e is JsonReaderException or JsonSerializationException)
            {
                // Not matching the JSON input type
                return new object[,] { { "Input string is not a valid json list" } };
            }

            // ParseResult is supplied alongside the orientation flag, unlike GetJsonKeys, whose
            // keys are already strings.
            return items.ToDrameZoArray2D(asColumns, Helpers.ParseResult);
        }

        [ExcelFunction(
            Name = "DrameZo.JSON.GetListItemByPosition",
            Description = "Gets the value in a JSON list by integer position"
            )]
        public static object GetJsonListItemByPosition(
            [ExcelArgument(Description = "JSON list")] string jsonList,
            [ExcelArgument(Description = "Integer position. Zero-indexed (i.e. enter 0 to get the first item in the list). Negative numbers can be used to select from the end of the list (i.e. enter -1 to get the final item in the list)")] int position
            )
        {
            List<Object> items = null;
            try
            {
                // Only JsonReaderException, raised for malformed text, becomes a message here.
                items = JsonConvert.DeserializeObject<List<Object>>(jsonList);
            }
            catch (JsonReaderException)
            {
                // Not matching the JSON input type
                return "Input string is not a valid json list";
            }

            var zeroIndexedPosition = position;
            // Negative positions count from the end by adding Count until non-negative: with 3
            // items, -1 becomes 2, and -4 becomes -1 then 2, so large negatives wrap. An empty
            // list skips the loop and stays negative.
            while (zeroIndexedPosition < 0 && items.Count > 0)
            {
                zeroIndexedPosition = items.Count + zeroIndexedPosition;
            }

            // Out-of-range positions return a message, e.g. position 5 on 3 items names 2 as the
            // maximum; on an empty list any position lands here and reports -1.
            if (zeroIndexedPosition < 0 || zeroIndexedPosition >= items.Count)
            {
                return $"Input position '{position}' is outside the valid range. As list indexing is zero-based the maximum valid value is '{items.Count - 1}'.";
            }
            
            return Helpers.ParseResult(items[zeroIndexedPosition]);
        }

        [ExcelFunction(
            Name = "DrameZo.JSON.GetJsonKeys",
            Description = "Gets the available keys from a JSON object"
            )]
        public static object[,] GetJsonKeys(
            [ExcelArgument(Description = "JSON object")] string jsonObject,
            [ExcelArgument(Description = "(Optional) key")] string key,
            [ExcelArgument(Description = "(Optional, default = FALSE) If 'TRUE' will expand into columns. If 'FALSE' will expand into rows.")] Boolean asColumns = false
            )
        {
            Dictionary<string,object> items;
            try
            {
                // Nested objects come out of this parse as JSON tokens, not dictionaries, which is
                // why the child is converted again below.
                items = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonObject);
            }
            catch (JsonReaderException)
            {
                // Not matching the JSON input type
                return new object[,] { { "Input string is not a valid json object" } };
            }

            Dictionary<string,object> keysContainer;
            // If we are looking for the keys of a child object then update items to refer to that
            if (!string.IsNullOrEmpty(key))
            {
                // A null or empty key lists the top-level keys; otherwise only a direct child of
                // the top-level object is searched.
                if (items.TryGetValue(key, out var existingValue))
                {
                    try
                    {
                        // Serializing the child and parsing it again as a dictionary turns a
                        // nested object into a key container; a child that is a number, string or
                        // array fails here and returns the message below.
                        keysContainer = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(existingValue));
                    }
                    catch
                    {
                        return new object[,] { { "Item at key was not a valid JSON object" } };
                    }
                }
                else
                {
                    return new object[,] { { "Could not find key on object" } };
                }
            }
            else
            {
                keysContainer = items;
            }

            return keysContainer.Keys.ToList().ToDrameZoArray2D(asColumns);
        }

        [ExcelFunction(
            Name = "DrameZo.JSON.GetJsonObjectValueByKey",
            Description = "Gets the value in a JSON object by its key"
            )]
        public static object GetJsonObjectValueByKey(
        [ExcelArgument(Description = "JSON object")] string jsonObject,
        [ExcelArgument(Description = "Key")] string key
        )
        {
            // This check runs before parsing, so an empty key reports "No key entered" even when
            // the JSON is invalid.
            if (key == null || key == string.Empty)
                return "No key entered";

            Dictionary<string, object> items = null;
            try
            {
                items = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonObject);
            }
            catch (JsonReaderException)
            {
                // Not matching the JSON input type
                return "Input string is not a valid json object";
            }

            object result = null;
            // Only top-level keys match, exactly and case-sensitively; a nested value returns as
            // JSON text, e.g. {"a":{"b":1}} with key "a" gives {"b":1}.
            if (items.TryGetValue(key, out result))
            {
                return Helpers.ParseResult(result);
            }
            else
            {
                return "The object does not contain the key '"+key+"'";
            }
        }


        [ExcelFunction(
            Name = "DrameZo.JSON.RangeToJsonList",
            Description = "Formats a range of values as a JSON list"
            )]
        public static string ToJsonList(
            [ExcelArgument(Description = "Array of values to combine into a JSON-formatted-string list")] Object[] items,
            [ExcelArgument(Description = "(Optional) When set to true the function will not escape valid JSON. Defaults to 'true'.")] Object checkForNestedJsonInput,
            [ExcelArgument(Description = "(Optional) Ignore empty cells. Defaults to 'false'.")] Object ignoreEmptyInput
        )
        {
            // Any argument that is not a real boolean, including an omitted one, keeps the default
            // true; ignoreEmpty below works the same way, so both flags default to true.
            bool checkForNestedJson = true;
            if (checkForNestedJsonInput is bool)
            {
                var checkForNestedJsonValue = (bool)checkForNestedJsonInput;
                checkForNestedJson = checkForNestedJsonValue;
            }

            bool ignoreEmpty = true;
            if (ignoreEmptyInput is bool)
            {
                var ignoreEmptyValue = (bool)ignoreEmptyInput;
                ignoreEmpty = ignoreEmptyValue;
            }

            var filteredItems = items.ToList();
            if (ignoreEmpty)
            {
                // Only null, omitted and empty-cell entries are dropped; empty strings and error
                // values stay and reach the serializer.
                filteredItems.RemoveAll(x => x == null || x is ExcelMissing || x is ExcelEmpty);
            }

            // With nested checking on, items "x" and "[1,2]" give ["x",[1,2]]. With ignoreEmpty
            // false an empty cell stays and makes CheckJsonCell throw, so the whole call fails
            // rather than writing null.
            return "[" + String.Join(",", filteredItems.Select(x => JsonSerializeObject(x, checkForNestedJson))) + "]";
        }

        [ExcelFunction(
            Name = "DrameZo.JSON.KeysValuesToJsonObject",
            Description = "Formats key/value pairs into a JSON object"
            )]
        public static string KeyValueToObject(
            [ExcelArgument(Description = "Array of values to combine into a JSON-formatted-string list")] Object[] keys,
            [ExcelArgument(Description = "Array of values to combine into a JSON-formatted-string list")] Object[] values,
            [ExcelArgument(Description = "When set to true the function will not escape valid JSON. Defaults to 'true'.")] Object checkForNestedJsonInput
        )
        {
            // Keys and values pair by index, so a length mismatch throws before any output is
            // built.
            if (keys.Length != values.Length) {
                throw new ArgumentException("There must be the same number of keys and values");
            }

            var objectSize = keys.Length;

            bool checkForNestedJson = true;
            if (checkForNestedJsonInput is bool)
            {
                var checkForNestedJsonValue = (bool)checkForNestedJsonInput;
                checkForNestedJson = checkForNestedJsonValue;
            }

            var sb = new StringBuilder("{");
            for (var i = 0; i < objectSize; i++)
            {
                // Each key is checked as the loop reaches it; the first non-string key throws and
                // the partial text is discarded. Duplicate keys are written as given.
                if (keys[i] is string)
                {
                    // The key is quoted and escaped by serialization, e.g. keys "a","b" with
                    // values "x","[1]" give {"a": "x","b": [1]} with nested checking on.
                    sb.Append(JsonConvert.SerializeObject(keys[i]));
                    sb.Append(": ");
                    sb.Append(JsonSerializeObject(values[i], checkForNestedJson));
                    if (i < objectSize - 1)
                    {
                        sb.Append(",");
                    }
                }
                else
                {
                    throw new ArgumentException("All keys must be strings");
                }
            }

            sb.Append("}");

            return sb.ToString();
        }

        private static string JsonSerializeObject(object item, bool checkForNestedJson)
        {
            // Validation comes first, so a pending, error, omitted or empty cell throws before
            // anything is written.
            Helpers.CheckJsonCell(item);
            if (checkForNestedJson && item is string text)
            {
                return JsonConvertTextIfNotJson(text);
            }
            
            return JsonConvert.SerializeObject(item);
        }

        private static string JsonConvertTextIfNotJson(string text)
        {
            // Try the input as a JSON object first
            try
            {
                // Parsing is used only as a test: text that is a JSON object or array is returned
                // unchanged and so embedded as raw JSON.
                var obj = JObject.Parse(text);
                return text;
            }
            catch (Exception) {}

            // Try the input as a JSON array
            try
            {
                var arrObj = JArray.Parse(text);
                return text;
            }
            catch (Exception) { }

            // Everything else becomes a quoted JSON string, including "5" or "true", which are
            // valid JSON but neither object nor array.
            return JsonConvert.SerializeObject(text);
        }
    }
}
