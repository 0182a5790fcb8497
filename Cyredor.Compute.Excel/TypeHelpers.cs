/*
 * Classifies declared input type strings into ValueTypes, names them for users, and checks whether
 * a worksheet cell fits them. A type string is tried against exact names, then a file or option
 * marker on the input, then generic List prefixes, and finally a guess from the word "list"; the
 * same tables classify a cell by its runtime type name. CheckInputCell chains these checks:
 * missing, pending and error cells first, then allowed options, then IsInputTypeMatching.
 */
using Cyredor.Compute.Models;
using ExcelDna.Integration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Cyredor.Compute.Excel
{
    public static class TypeHelpers
    {
        /// <summary>
        /// Looked up case-insensitively for both declared types and a cell value's runtime type
        /// name, such as "System.Double" for an Excel number, so .NET names sit beside the short
        /// and typing.List forms.
        /// </summary>
        private static readonly Dictionary<string, ValueTypes> ExactTypeMappings = new Dictionary<string, ValueTypes>(StringComparer.OrdinalIgnoreCase)
    {
        { "System.Single", ValueTypes.Number },
        { "System.Double", ValueTypes.Number },
        { "System.Decimal", ValueTypes.Number },
        { "System.Int32", ValueTypes.Number },
        { "System.Int64", ValueTypes.Number },
        { "System.String", ValueTypes.Text },
        { "System.Boolean", ValueTypes.TrueOrFalse },
        { "System.Char", ValueTypes.Character },
        { "str", ValueTypes.Text },
        { "int", ValueTypes.Number },
        { "float", ValueTypes.Number },
        { "bool", ValueTypes.TrueOrFalse },
        { "typing.List[float]", ValueTypes.NumberList },
        { "typing.List[int]", ValueTypes.NumberList },
        { "typing.List[str]", ValueTypes.TextList },
        { "typing.List[bool]", ValueTypes.BooleanList }
    };

        /// <summary>
        /// Runtime names of generic lists carry assembly details after the element type, so these
        /// keys are tested with StartsWith rather than looked up; those StartsWith calls compare
        /// case-sensitively whatever this dictionary's comparer is.
        /// </summary>
        private static readonly Dictionary<string, ValueTypes> PrefixTypeMappings = new Dictionary<string, ValueTypes>(StringComparer.OrdinalIgnoreCase)
    {
        { "System.Collections.Generic.List`1[[System.String", ValueTypes.TextList },
        { "System.Collections.Generic.List`1[[System.Single", ValueTypes.NumberList },
        { "System.Collections.Generic.List`1[[System.Double", ValueTypes.NumberList },
        { "System.Collections.Generic.List`1[[System.Decimal", ValueTypes.NumberList },
        { "System.Collections.Generic.List`1[[System.Int32", ValueTypes.NumberList },
        { "System.Collections.Generic.List`1[[System.Int64", ValueTypes.NumberList },
        { "System.Collections.Generic.List`1[[System.Boolean", ValueTypes.BooleanList }
    };
        /// <summary>
        /// The four list kinds; IsInputList and the list branch of IsInputTypeMatching both rely on
        /// this set.
        /// </summary>
        private static readonly HashSet<ValueTypes> ValidListTypes = new HashSet<ValueTypes>
    {
        ValueTypes.TextList,
        ValueTypes.BooleanList,
        ValueTypes.JsonList,
        ValueTypes.NumberList
    };
        /// <summary>
        /// ValueTypes.File has no entry, so a file input's display name falls back to its raw Type
        /// string.
        /// </summary>
        private static Dictionary<ValueTypes, String> ValueTypeMap = new Dictionary<ValueTypes, String>()
    {
        { ValueTypes.Unknown, "unknown" },
        { ValueTypes.Number, "number" },
        { ValueTypes.Text, "text" },
        { ValueTypes.TrueOrFalse, "true/false" },
        { ValueTypes.Character, "character" },
        { ValueTypes.Option, "option" },
        { ValueTypes.Json, "json" },
        { ValueTypes.NumberList, "list(number)" },
        { ValueTypes.TextList, "list(text)" },
        { ValueTypes.BooleanList, "list(true/false)" },
        { ValueTypes.JsonList, "list(json)" }
    };

        public static string TranslateTypeToUserFriendly(Input input)
        {
            var valueType = TranslateTypeToValueTypes(input);

            // There's a mapping for ValueTypes to user-friendly names
            if (ValueTypeMap.TryGetValue(valueType, out var userFriendlyType))
            {
                return userFriendlyType;
            }

            // Otherwise just use the type string if it exists
            return input.Type;
        }

        /// <summary>
        /// The order of checks decides overlaps: an exact mapping wins over the file check and the
        /// option list, so an "str" input with allowed values is Text, not Option. Without file or
        /// option markers, "System.Collections.Generic.List`1[[System.Int32, ..." is NumberList by
        /// prefix, "typing.List[dict]" is JsonList because it contains "list", and "dict" is Json.
        /// </summary>
        public static ValueTypes TranslateTypeToValueTypes(Input input)
        {
            if (string.IsNullOrEmpty(input.Type))
            {
                return ValueTypes.Unknown;
            }

            if (ExactTypeMappings.TryGetValue(input.Type, out var exactType))
            {
                return exactType;
            }

            if (input.CheckFile())
            {
                return ValueTypes.File;
            }

            if (input.Values != null && input.Values.Count > 0)
            {
                return ValueTypes.Option;
            }

            foreach (var mapping in PrefixTypeMappings)
            {
                if (input.Type.StartsWith(mapping.Key))
                {
                    return mapping.Value;
                }
            }

            // This is a hack. It'd be better to get the real type instead of guessing "list" somewhere in the string
            return input.Type.ToLower().Contains("list") ? ValueTypes.JsonList : ValueTypes.Json;
        }

        public static Boolean IsStringInListFormat(String input)
        {
            // Only the start is anchored: "[1, 2]" and "[a]x" match, while "[]" does not, since at
            // least one non-comma character must sit between the brackets.
            var jsonListRegex = new Regex(@"^\[([^,]+)(\s*,\s*[^,]+)*\]");
            Boolean isListMatch = jsonListRegex.IsMatch(input);
            return isListMatch;
        }

        public static Boolean IsInputTypeMatching(object cellInput, Input input)
        {
            // The cell's runtime type name, e.g. "System.Double" or "System.String", is classified
            // with the same tables as the declared type.
            var cellType = cellInput.GetType().ToString();
            if (string.IsNullOrEmpty(input.Type) || string.IsNullOrEmpty(cellType))
            {
                return true;
            }

            var expectedType = TranslateTypeToValueTypes(input);
            var containsExactTypeMapping = ExactTypeMappings.TryGetValue(cellType, out var cellValueType);  // cell type could be unmapped

            // handle the case where excel passes in file paths as text
            if (expectedType == ValueTypes.File)
            {
                // A file path arrives as text, so a File input accepts only a string cell.
                return cellValueType == ValueTypes.Text;
            }

            // handle the input cell being a list
            if (ValidListTypes.Contains(expectedType))
            {
                // if the cell contents are in json list representation (a string), then we're good
                if (IsStringInListFormat(cellInput.ToString()))
                {
                    // A string that looks like a JSON list is accepted for any list type without
                    // checking its elements.
                    return true;
                }
                else if (containsExactTypeMapping)
                {
                    // Deal with text in the cell which was parsed by the data connectors reading from Excel as text not True/False
                    // or some other otherwise mismatched/mangled type
                    ValueTypes expectedListEntryType;
                    switch (expectedType)
                    {
                        case ValueTypes.TextList:
                            expectedListEntryType = ValueTypes.Text;
                            break;
                        case ValueTypes.BooleanList:
                            expectedListEntryType = ValueTypes.TrueOrFalse;
                            break;
                        case ValueTypes.JsonList:
                            expectedListEntryType = ValueTypes.Json;
                            break;
                        case ValueTypes.NumberList:
                            expectedListEntryType = ValueTypes.Number;
                            break;
                        default:
                            expectedListEntryType = ValueTypes.Unknown;
                            break;
                    }

                    // A single scalar whose kind matches the list's element type is also accepted,
                    // e.g. a number cell for "typing.List[int]"; otherwise control falls through
                    // to the checks below.
                    if (expectedListEntryType == cellValueType)
                    {
                        return true;
                    }
                }
            }

            // handle generic types - this is when we know the type mapping for both input and cell type
            if (ExactTypeMappings.TryGetValue(input.Type, out var inputValueType) && containsExactTypeMapping)
            {
                // With both sides mapped, an exact kind match passes; a true/false input also
                // accepts text that trims and lowercases to "true" or "false", so " TRUE " passes;
                // anything else fails, e.g. the text "5" for an "int" input.
                if (Equals(inputValueType, cellValueType))  // a match
                {
                    return true;
                }
                else if (inputValueType == ValueTypes.TrueOrFalse && cellValueType == ValueTypes.Text)
                {
                    // hack: text could be true or false in the parsed form
                    var textCell = cellInput.ToString().Trim().ToLower();
                    return textCell == "true" || textCell == "false";
                }
                return false;
            }

            // handle list and other generic types
            foreach (var mapping in PrefixTypeMappings)
            {
                if (input.Type.StartsWith(mapping.Key))
                {
                    // Reached only when either side lacked an exact mapping; a generic List prefix
                    // can supply the kind for either side, e.g. a cell whose runtime type is a
                    // List of String becomes TextList.
                    inputValueType = mapping.Value;
                }

                if (cellType.StartsWith(mapping.Key))
                {
                    cellValueType = mapping.Value;
                }
            }

            // An input kind that is still Unknown here is accepted without comparison; otherwise
            // the two kinds must be equal.
            if (inputValueType == ValueTypes.Unknown)   // we don't know the spreadsheet type, so can't be sure
            {
                return true;
            }

            // guess the types match (but could be wrong...)
            return inputValueType == cellValueType;
        }

        public static Boolean IsInputList(Input input)
        {
            var expectedType = TranslateTypeToValueTypes(input);
            return ValidListTypes.Contains(expectedType);
        }

        public static Boolean IsInputTextList(Input input)
        {
            var expectedType = TranslateTypeToValueTypes(input);
            return expectedType == ValueTypes.TextList;
        }

        /// <summary>
        /// Order matters: the missing or empty shortcut comes first, then pending data, then
        /// errors, then missing-value rules, options and finally the type check.
        /// </summary>
        public static void CheckInputCell(object item, Input input, Boolean throwOnMissing = true,
            string prependMessage = "Error")
        {
            // An optional input that is missing or empty, or any such input when missing values
            // are allowed, skips all further checks, including the option list.
            if (item is ExcelMissing || item is ExcelEmpty)
            {
                if (input.IsOptional || !throwOnMissing)
                {
                    return;
                }
            }

            if (item is ExcelError && (ExcelError)item == ExcelError.ExcelErrorGettingData)
            {
                // A pending value throws GettingDataException rather than a type error, keeping it
                // distinct from a bad argument.
                throw new Exceptions.GettingDataException();
            }

            if (item is ExcelError)
            {
                var expectedType = TranslateTypeToValueTypes(input);
                // An unquoted word typed into a formula reaches here as an Excel error, so text
                // and option inputs get a hint about quotation marks instead of a bare type
                // message.
                if (expectedType == ValueTypes.Text || expectedType == ValueTypes.Option)
                {
                    throw new ArgumentException($"{prependMessage}: The value entered into argument \"{input.Name}\" should be text. If you have entered the value directly into the formula ensure that it is enclosed in quotation marks e.g. \"value\"");
                }
                throw new ArgumentException($"{prependMessage}: Input item \"{input.Name}\" should be of type {expectedType}.");
            }

            // With throwOnMissing false, missing and empty cells have already returned above, so
            // only an empty string is affected: it goes on to the option and type checks.
            if (throwOnMissing)
            {
                if (item is ExcelMissing)
                {
                    throw new ArgumentException($"{prependMessage}: Input item \"{input.Name}\" was missing");
                }
                else if (item is ExcelEmpty)
                {
                    throw new ArgumentException($"{prependMessage}: Input item \"{input.Name}\" was empty");
                }
                else if (item is string text && string.IsNullOrEmpty(text))
                {
                    throw new ArgumentException($"{prependMessage}: Input item \"{input.Name}\" was an empty string");
                }
            }

            if (input.Values != null && input.Values.Count > 0)
            {
                // Numbers bypass both the option list and the type check, returning here before
                // IsInputTypeMatching.
                if (item is int || item is double)
                {
                    return;
                }

                // Other values must equal one option exactly by their ToString text, case
                // included; empty options are left out of the listed choices.
                if (!input.Values.Any(v => string.Equals(item.ToString(), v)))
                {
                    throw new ArgumentException($"{prependMessage}: The value entered into {input.Name} was not one of the available options. Valid options are: {string.Join(", ", input.Values.Where(i => !string.IsNullOrEmpty(i)))}");
                }
            }

            if (!IsInputTypeMatching(item, input))
            {
                // The message uses the display name, e.g. "should be a list(number) value".
                throw new ArgumentException($"{prependMessage}: Input item \"{input.Name}\" should be a {TranslateTypeToUserFriendly(input)} value");
            }
        }

    }
}
