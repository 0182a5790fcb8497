using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using Cyredor.Compute.Excel.XMLSettings;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cyredor.Compute.Excel
{
    public static class CustomXML
    {
        private static string xmlNamespace = "https://compute.cyredor.digital/schemas/dramezojob";

        private static Workbook GetCurrentWorkbook()
        {
            return ExcelResources.XlApp.ActiveWorkbook;
        }

        /// <summary>
        /// Only the first part in this namespace is ever read or deleted by the callers below.
        /// </summary>
        private static IEnumerator GetXmlEnumerator()
        {
            IEnumerator enumerator = GetCurrentWorkbook().CustomXMLParts.SelectByNamespace(xmlNamespace).GetEnumerator();

            enumerator.Reset();

            return enumerator;
        }

        public static void WriteAllData(Dictionary<string, object> usersToJobNumbers)
        {
            // Removes the existing part first so the workbook holds one part per namespace after
            // the add.
            ClearAllStoredData();
            // Serialised JSON is escaped before being placed as element text, and the XML parser
            // reverses it when ReadAllStoredData reads the text.
            string serialised = XmlEscape(JsonConvert.SerializeObject(usersToJobNumbers));
            string xml = @"<?xml version=""1.0"" encoding=""utf-8"" ?><dramezojob xmlns=""" + xmlNamespace + "\" > <jobnumber>" + serialised + "</jobnumber></dramezojob>";

            CustomXMLParts myCustXMLParts = GetCurrentWorkbook().CustomXMLParts;
            myCustXMLParts.Add(xml);
        }

        public static void Write<T>(IXMLSetting<T> setting)
        {
            // Read-modify-write of the whole map: every user's data is rewritten, not just this
            // user's entry.
            Dictionary<string, object> usersToJobNumbers = ReadAllStoredData();

            string username = ExcelResources.UserName;

            // Get the index to this user's stored X
            Dictionary<string, object> userSpecificProps;
            // A missing user key throws here, and the catch starts this user with an empty
            // property set.
            try
            {
                dynamic value = usersToJobNumbers[username];
                userSpecificProps = DynamicToDictionary(value);
            }
            catch
            {
                userSpecificProps = new Dictionary<string, object>();
            }

            // Set the X on the user-specific value object
            // against a key of the name of the setting
            // This handles the case where the value is being updated for this user
            try
            {
                // Existing values come back from JSON as JValue, so updating in place keeps the
                // token; anything else is replaced outright.
                JValue jvalue = (userSpecificProps[setting.Name] as JValue);
                if (jvalue != null)
                {
                    // It's an existing setting which needs updating
                    jvalue.Value = setting.Value;
                }
                else
                {
                    // It's a new user, so just replace the value object
                    userSpecificProps[setting.Name] = setting.Value;
                }
            }
            catch
            {
                // It's a new user, so just replace the value object
                userSpecificProps[setting.Name] = setting.Value;
            }

            // Assign other properties
            foreach (KeyValuePair<string, object> prop in setting.AdditionalProps)
            {
                try
                {
                    JValue jvalue = (userSpecificProps[prop.Key] as JValue);
                    if (jvalue != null)
                    {
                        // It's an existing setting which needs updating
                        jvalue.Value = prop.Value;
                    }
                    else
                    {
                        // It's a new user, so just replace the value object
                        userSpecificProps[prop.Key] = prop.Value;
                    }
                }
                catch
                {
                    // It's a new user, so just replace the value object
                    userSpecificProps[prop.Key] = prop.Value;
                }
            }

            // Create new anonymous object
            // HACK: Have to go via a dynamic object with .Net4 style COM PIA non-embedded types
            dynamic dynamicObject = new ExpandoObject();

            // The user's properties are copied into an ExpandoObject, stored under the user name
            // and serialised in WriteAllData.
            IDictionary<string, object> dynamicDictionary = dynamicObject;
            foreach (KeyValuePair<string, object> kp in userSpecificProps)
            {
                dynamicDictionary.Add(kp);
            }

            // Put it back in the array of anonymous objects for users
            usersToJobNumbers[username] = dynamicObject;

            WriteAllData(usersToJobNumbers);
        }

        /// <summary>
        /// Returns only stored keys that also appear in the setting's AdditionalProps; null when
        /// the user has no entry or reading fails.
        /// </summary>
        public static Dictionary<string, object> ReadAdditionalProps<T>(IXMLSetting<T> setting)
        {
            Dictionary<string, object> usersToJobNumbers = ReadAllStoredData();

            string username = ExcelResources.UserName;

            // Get the index to this user's stored X
            try
            {
                dynamic value = usersToJobNumbers[username];
                Dictionary<string, object> userSpecificProps = DynamicToDictionary(value);

                var returnDict = new Dictionary<string, object>();
                // Extra props
                foreach (var userProps in userSpecificProps)
                {
                    foreach (var addtionalProp in setting.AdditionalProps)
                    {
                        if (userProps.Key == addtionalProp.Key)
                        {
                            returnDict[userProps.Key] = userProps.Value;
                        }
                    }
                }
                return returnDict;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Any failure, such as no entry for the user, a missing setting name or a cast to T that
        /// does not match, falls back to setting.Default and also stores it on the setting.
        /// </summary>
        public static T Read<T>(IXMLSetting<T> setting)
        {
            Dictionary<string, object> usersToJobNumbers = ReadAllStoredData();

            string username = ExcelResources.UserName;

            // Get the index to this user's stored X
            try
            {
                dynamic value = usersToJobNumbers[username];
                Dictionary<string, object> userSpecificProps = DynamicToDictionary(value);

                // Retrieve by setting name
                T res = (T)((JValue)userSpecificProps[setting.Name]).Value;

                setting.Value = res;

                return res;
            }
            catch (System.Exception)
            {
                // In case it fails
                setting.Value = setting.Default;

                return setting.Default;
            }
        }

        /// <summary>
        /// Turns the deserialised per-user object into a name-to-value map via its type descriptor
        /// properties.
        /// </summary>
        private static Dictionary<string, object> DynamicToDictionary(dynamic obj)
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            foreach (PropertyDescriptor propertyDescriptor in TypeDescriptor.GetProperties(obj))
            {
                object currentValue = propertyDescriptor.GetValue(obj);
                d.Add(propertyDescriptor.Name, currentValue);
            }
            return d;
        }

        /// <summary>
        /// Only the first matching part is deleted; a second part in the same namespace would
        /// remain.
        /// </summary>
        public static void ClearAllStoredData()
        {
            IEnumerator enumerator = GetXmlEnumerator();
            if (enumerator.MoveNext())
            {
                CustomXMLPart myCustXML = (CustomXMLPart)enumerator.Current;
                if (myCustXML != null && myCustXML.BuiltIn == false && myCustXML.NamespaceURI == xmlNamespace)
                {
                    myCustXML.Delete();
                }
            }
        }

        /// <summary>
        /// Rewrites the stored data without this user's entry; the other users' entries are kept.
        /// </summary>
        public static void ClearUserJobNumber()
        {
            Dictionary<string, object> usersToJobNumbers = ReadAllStoredData();

            string username = ExcelResources.UserName;

            if (usersToJobNumbers.ContainsKey(username))
            {
                usersToJobNumbers.Remove(username);
            }

            WriteAllData(usersToJobNumbers);
        }

        /// <summary>
        /// With no stored part, Current is null and the NullReferenceException gives an empty map;
        /// other exceptions propagate.
        /// </summary>
        public static Dictionary<string, object> ReadAllStoredData()
        {
            try
            {
                IEnumerator enumerator = GetXmlEnumerator();

                enumerator.MoveNext();

                CustomXMLPart myCustXMLPart = (CustomXMLPart)enumerator.Current;

                // The prefix "x" must be registered before the XPath below can resolve the
                // namespaced elements.
                myCustXMLPart.NamespaceManager.AddNamespace("x", xmlNamespace);

                string potatoes = myCustXMLPart.SelectSingleNode("/x:dramezojob/x:jobnumber").Text;

                var res = JsonConvert.DeserializeObject<Dictionary<string, object>>(potatoes);

                return res;
            }
            catch (System.NullReferenceException)
            {
                return new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// The ampersand is replaced first so the entities added for the other characters are not
        /// escaped again.
        /// </summary>
        public static string XmlEscape(string unescaped)
        {
            return unescaped.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// Reverses XmlEscape using the same three tokens, the ampersand last.
        /// </summary>
        public static string XmlUnescape(string escaped)
        {
            return escaped.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
        }
    }
}
