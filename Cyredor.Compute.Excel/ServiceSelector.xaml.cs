/*
 * Dialog that lists the services passed in through DataContext, filters them as the user types,
 * and holds the fast-mode and synchronous switches. The Loaded handler fills both the visible list
 * and a lookup keyed by name plus latest version, and searches run against that lookup. The switch
 * handlers only change fields; nothing is saved until Button_Click writes both settings and closes
 * the dialog with a true result.
 */
using Cyredor.Compute.DesktopUtils;
using static Cyredor.Compute.DesktopUtils.Logging;
using FuzzySharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using HA = HtmlAgilityPack;

namespace Cyredor.Compute.Excel
{
  /// <summary>
  /// Interaction logic for ServiceSelector.xaml
  /// </summary>
  public partial class ServiceSelector : Window
  {
    XMLSettings.SynchronousSetting _SynchronousSetting = XMLSettings.ConfigXML.SynchronousSetting;
    bool _FastMode;
    bool _Synchronous;
    DebounceDispatcher debounceTimer = new DebounceDispatcher();

    Dictionary<string, Service> searchServices = new Dictionary<string, Service>();

    public ServiceSelector()
    {
      InitializeComponent();
      // The switches start from the stored settings; the fields then track the user's clicks.
      _FastMode = XMLSettings.FastMode.mode == XMLSettings.SpeedModes.Fast;
      _Synchronous = _SynchronousSetting.Value;
      fastModeSwitch.IsChecked = _FastMode;
      synchronousModeSwitch.IsChecked = CustomXML.Read<bool>(_SynchronousSetting);
      this.Loaded += ServiceSelector_Loaded;
    }

    private void ServiceSelector_Loaded(object sender, RoutedEventArgs e)
    {
      FilteredServices.Items.Clear();
      var services = this.DataContext as IEnumerable<Service>;
      if (services != null)
      {
        foreach (var s in services)
        {
          FilteredServices.Items.Add(s);
          // Services with the same name and latest version share a key, so only the last one stays
          // searchable.
          searchServices[s.Name + s.LatestVersion] = s;
        }
      }
      SearchPhrase.Focus();
    }

    private void SearchPhrase_KeyUp(object sender, KeyEventArgs e)
    {
      FilteredServices.Items.Clear();
      var searchTerm = SearchPhrase.Text.Trim();
      // Terms shorter than three characters show every service right away, without filtering.
      if (searchTerm.Length < 3)
      {
        foreach (var item in searchServices)
        {
          FilteredServices.Items.Add(item.Value);
        };
      }
      else
      {
        
        // Filtering waits until typing has paused for 100 ms and the dispatcher is idle. The list
        // was already cleared when the key was released.
        debounceTimer.Debounce(
          100,
          (parm) =>
          {
            // a term changed since, or cut below three characters, has its own list already
            if (SearchPhrase.Text.Trim() != searchTerm) return;
            var allKeys = searchServices.Keys.ToList();
            var foundKeys = new List<Service>();
            foreach (var key in allKeys)
            {
              // Both strings are lowercased and split on whitespace; a service matches when any of
              // its words contains any search word. For example, the key "Steel Beam2.1" yields
              // "beam2.1", which contains "bea".
              if (ContainsSomeItems<string>(key.ToLowerInvariant().Split(), searchTerm.ToLowerInvariant().Split()))
              {
                foundKeys.Add(searchServices[key]);
              }
            }

            // Matches are ordered by FuzzySharp similarity between the service name and the whole
            // term, best match first.
            foundKeys = foundKeys.OrderByDescending(x => Fuzz.Ratio(x.Name, searchTerm)).ToList();
            foreach (var item in foundKeys)
            {
              FilteredServices.Items.Add(item);
            };

          },
          null,
          System.Windows.Threading.DispatcherPriority.ApplicationIdle);
      }
    }
    private static bool ContainsSomeItems<T>(IEnumerable<string> a, IEnumerable<string> b)
    {
      return a.Where(x => b.Any(y => x.Contains(y))).Any();
    }

    private void SearchPhrase_TextChanged(object sender, TextChangedEventArgs e)
    {
       // The placeholder shows only while the box is completely empty; whitespace alone hides it.
       txtPlaceholder.Visibility = string.IsNullOrEmpty(SearchPhrase.Text)
         ? Visibility.Visible : Visibility.Collapsed;
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      // Setting DialogResult closes the modal dialog. Only this path saves the switch states.
      this.DialogResult = true;
      XMLSettings.FastMode.mode = _FastMode ? XMLSettings.SpeedModes.Fast : XMLSettings.SpeedModes.Slow;
      _SynchronousSetting.Value = _Synchronous;
      CustomXML.Write<bool>(_SynchronousSetting);
    }

    void HandleFastModeCheck(object sender, RoutedEventArgs e)
    {
      CheckBox checkBox = (CheckBox)sender;
      _FastMode = true;
    }
    void HandleFastModeUnchecked(object sender, RoutedEventArgs e)
    {
      CheckBox checkBox = (CheckBox)sender;
      _FastMode = false;
    }
    void HandleSynchronousCheck(object sender, RoutedEventArgs e)
    {
      _Synchronous = true;
    }
    void HandleSynchronousUnchecked(object sender, RoutedEventArgs e)
    {
      _Synchronous = false;
    }
  }
}
