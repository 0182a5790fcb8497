/*
 * Boolean setting named 'Synchronous' whose constructor loads its saved value through
 * CustomXML.Read, so each new instance reflects what is stored.
 */
using System.Collections.Generic;

namespace Cyredor.Compute.Excel.XMLSettings
{
    public class SynchronousSetting : IXMLSetting<bool>
    {
        public string Name { get; } = "Synchronous";
        public bool Default { get; }
        public bool Value { get; set; }
        public string SettingsMessage { get; set; } = "WARNING: Will cause excel to run slower";
        public Dictionary<string, object> AdditionalProps { get; set; } = new Dictionary<string, object>();

        public SynchronousSetting()
        {
            Value = CustomXML.Read(this);
        }
    }
}
