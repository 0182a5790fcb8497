/*
 * Lists a library version's calcs and lets the user narrow them by typing, handing the chosen calc
 * to the MethodSelectorMain window passed in. The constructor builds one search string per calc
 * and shows up to 100 of them sorted by name. Each key-up with at least three characters
 * schedules, through the debouncer, a substring filter over those strings followed by a fuzzy
 * ranking on calc name. Picking a card passes its calc to msm.SetCalc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using FuzzySharp;

using Cyredor.Compute.DesktopUtils.UI;

using Calc = Cyredor.Compute.Models.Calc;
using LibraryVersion = Cyredor.Compute.Models.LibraryVersion;

namespace Cyredor.Compute.DesktopUtils
{
    public partial class FunctionSelector : Page
    {

        // various
        DebounceDispatcher debounceTimer = new DebounceDispatcher();
        /// <summary>
        /// Keys are the calc name plus its api path with "/", "_" and "+" turned into spaces. For
        /// example, name "Beam" with api "steel/beam_check" gives "Beam steel beam check". Two
        /// calcs that produce the same key leave only the later one here.
        /// </summary>
        Dictionary<string, Calc> searchToCalcs = new Dictionary<string, Calc>();

        MethodSelectorMain msm;

        public FunctionSelector(LibraryVersion libVer, MethodSelectorMain msm)
        {
            InitializeComponent();
            
            Loaded += Window_Loaded;

            foreach (var calc in libVer.Calcs)
            {
                var words = calc.Api;
                words = words.Replace("/", " ");
                words = words.Replace("_", " ");
                words = words.Replace("+", " ");

                var search = calc.Name + " " + words;
                // The indexer overwrites rather than throwing, so a repeated key does not stop
                // construction.
                searchToCalcs[search] = calc;
            }

            // used for selecting
            this.msm = msm;
            // The initial list keeps the first 100 calcs in library order and then sorts those by
            // name.
            ShowList(libVer.Calcs);
        }

        private void BackToLibraries(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void SearchPhrase_KeyUp(object sender, KeyEventArgs e)
        {
            string searchTerm = SearchPhrase.Text.Trim();
            // Phrases shorter than three characters after trimming leave the current list
            // unchanged.
            if (searchTerm.Length < 3)
                return;

            // Filtering goes through the debouncer with an interval of 100 rather than running
            // directly on every key-up.
            debounceTimer.Debounce(
                        interval: 100,
                        action: parm =>
                        {
                            var keys = searchToCalcs.Keys.ToList();
                            FunctionList.Items.Clear();

                            List<Calc> filteredCalcs = new List<Calc>();

                            // Keys and phrase are both lowercased and split on whitespace before
                            // matching, so matching ignores case.
                            foreach (string key in keys)
                            {
                                // Each search key combines the calc name with the words of its api path.
                                // For a result to be displayed, some word of the key must contain a word of the search phrase
                                if (ContainsSomeItems<string>(key.ToLowerInvariant().Split(), searchTerm.ToLowerInvariant().Split()))
                                {
                                    filteredCalcs.Add(searchToCalcs[key]);
                                }
                            }

                            // Higher Fuzz.Ratio between the calc name and the phrase comes first.
                            // Only the name affects the order, even when the match came from api
                            // words.
                            filteredCalcs = filteredCalcs.OrderByDescending(x => Fuzz.Ratio(x.Name, searchTerm)).ToList();

                            // Passing false keeps the fuzzy ranking instead of re-sorting by name.
                            // The 100-item cap still applies.
                            ShowList(filteredCalcs, false);

                        },
                        param: null
                    );
        }

        private static bool ContainsAllItems<T>(IEnumerable<T> a, IEnumerable<T> b)
        {
            return !b.Except(a).Any();
        }

        /// <summary>
        /// Returns true when any word of a contains any word of b as a substring. For example,
        /// "check" matches the search word "che". An empty b gives false.
        /// </summary>
        private static bool ContainsSomeItems<T>(IEnumerable<string> a, IEnumerable<string> b)
        {
            return a
              .Where(x => b.Any(y => x.Contains(y)))
              .Any();
        }

        private void FunctionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the list fires this with no added items: there is no selection to set.
            if (e.AddedItems.Count == 0) return;
            // The list only holds FunctionInfoCard items added by ShowList.
            var selected = e.AddedItems[0] as FunctionInfoCard;
            msm.SetCalc(selected.CalcInfo.Calc);
        }

        private void ShowList(List<Calc> calcs, bool sortByName = true)
        {
            // Truncation happens before sorting, so a name sort orders only the first 100 given.
            calcs = calcs.Take(100).ToList();

            if (sortByName)
                calcs = calcs.OrderBy(x => x.Name).ToList();

            FunctionList.Items.Clear();
            foreach (var calc in calcs)
                FunctionList.Items.Add(new FunctionInfoCard(calc));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.SearchPhrase.Focus();            
        }
    }
}
