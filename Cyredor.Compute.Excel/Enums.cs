namespace Cyredor.Compute.Excel
{
    /// <summary>
    /// Which messages in an error, warning and remark (EWR) cell a calculation may replace: all of
    /// them, or only input errors.
    /// </summary>
    public enum EWR_CLEAR_SETTING
    {
        ALL,
        INPUTS,
    }

    /// <summary>
    /// What kind of value an input takes in a cell.
    /// </summary>
    public enum ValueTypes
    {
        Unknown,
        Number,
        Text,
        TrueOrFalse,
        Character,
        Option,
        Json,
        NumberList,
        TextList,
        BooleanList,
        JsonList,
        File,
    }
}

namespace Cyredor.Compute.Excel.XMLSettings
{
    /// <summary>
    /// How often Excel refreshes results that arrive in the background: the value is the RTD
    /// throttle interval in milliseconds (Excel's default is 2000).
    /// </summary>
    public enum SpeedModes
    {
        Fast = 0,
        Slow = 2000,
    }
}
