using System.Collections.Generic;

namespace Cyredor.Compute.Excel.XMLSettings
{
    /// <summary>
    /// A per-user setting stored in the workbook's custom XML (CustomXML.Read/Write): its name there,
    /// its default, its current value, the message shown beside it, and further properties stored
    /// with it.
    /// </summary>
    public interface IXMLSetting<T>
    {
        string Name { get; }
        T Default { get; }
        T Value { get; set; }
        string SettingsMessage { get; set; }
        Dictionary<string, object> AdditionalProps { get; set; }
    }
}
