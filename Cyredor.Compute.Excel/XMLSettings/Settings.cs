/*
 * Holds shared setting instances and the fast-mode switch stored through CustomXML. Reading
 * FastMode.mode returns the stored flag as a speed mode. Setting it stores the flag and sets
 * Excel's RTD throttle interval from the mode, after Initialize has applied the stored mode once.
 */
using System;
using System.Collections.Generic;
using Cyredor.Compute.DesktopUtils;
using static Cyredor.Compute.DesktopUtils.Logging;
using System.Xml.Serialization;

namespace Cyredor.Compute.Excel.XMLSettings
{
  internal static class ConfigXML
  {
    public static readonly SynchronousSetting SynchronousSetting = new SynchronousSetting();
    public static readonly FastMode FastMode = new FastMode();
    public static readonly Job Job = new Job();
  }


  public class FastMode : IXMLSetting<bool>
  {
    public bool Value { get; set; }

    private static bool _initialized = false;
    private static bool _initializing = false;
    private static readonly object _initializeLock = new object();

    public static SpeedModes mode
    {
      get
      {
        if (!_initialized && !_initializing)
        {
          Initialize();
        }

        var fastMode = CustomXML.Read<bool>(ConfigXML.FastMode);
        if (!fastMode)
        {
          return SpeedModes.Slow;
        }

        return SpeedModes.Fast;
      }
      set
      {

        DefaultSpeed = value;

        if (!_initialized && !_initializing)
        {
          Initialize();
        }

        // Initialize first reapplies the stored mode, then this call applies the new one, so the
        // new value is the one that stays.
        ApplyMode(value);
      }
    }

    public static void Initialize()
    {

      // Raised before ApplyMode(mode) runs, so that the mode getter it calls does not enter
      // Initialize again.
      _initializing = true;

      if (!_initialized)
      {
        lock (_initializeLock)
        {
          // Checked again inside the lock so only one caller applies the mode. A logged failure
          // leaves _initialized false, and a later access tries again.
          if (!_initialized)
          {
            try
            {
              ApplyMode(mode);
              _initialized = true;
            }
            catch (Exception e)
            {
              Logger.Information($"Error initializing fast mode: {e}");
            }
          }
        }
      }

      _initializing = false;
    }
    public static void ApplyMode(SpeedModes speed)
    {
      // create system file for CLI to reference
      ConfigXML.FastMode.Value = speed == SpeedModes.Fast;
      // set CLI config
      CustomXML.Write<bool>(ConfigXML.FastMode);
      Logger.Information("user name: " + ExcelResources.UserName);
      // The enum's numeric value becomes the RTD throttle interval, which Excel counts in
      // milliseconds.
      ExcelResources.XlApp.RTD.ThrottleInterval = (int)speed;
      Logger.Information($"throttle interval: {ExcelResources.XlApp.RTD.ThrottleInterval}");
    }

    private static SpeedModes DefaultSpeed = SpeedModes.Fast;

    public string Name { get; } = "FastMode";
    public bool Default { get; } = true;

    public string SettingsMessage { get; set; } = "Warning, can cause issues";

    public Dictionary<string, object> AdditionalProps { get; set; } = new Dictionary<string, object>();
  }
}
