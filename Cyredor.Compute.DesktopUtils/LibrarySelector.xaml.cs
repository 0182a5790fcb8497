/*
 * Shows each library as a button, placed on one of four tabbed grids by the status of its first
 * library version. Clicking a button loads that version through the cache and navigates to
 * FunctionSelector, carrying the MethodSelectorMain window along. PopulateControls runs from the
 * constructor as async void, so buttons appear after the view model finishes loading. Each button
 * keeps its library in DataContext for the click handler.
 */
using Cyredor.Compute.Connect;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using ComputeCalc = Cyredor.Compute.Models.Calc;
using ComputeLibrary = Cyredor.Compute.Models.Library;
using ComputeLibraryVersion = Cyredor.Compute.Models.LibraryVersion;
using Cyredor.Compute.DesktopUtils.ViewModels;

namespace Cyredor.Compute.DesktopUtils
{
    public partial class LibrarySelector : Page
    {
        private MethodSelectorMain msm;
        private readonly LibrarySelectorViewModel _librarySelectorViewModel;
        /// <summary>
        /// Set while one library is being fetched, so repeated clicks are ignored until that fetch
        /// ends.
        /// </summary>
        private bool inProgress;
        public LibrarySelector(MethodSelectorMain msm, LibrarySelectorViewModel librarySelectorViewModel)
        {
            InitializeComponent();
            this.msm = msm;
            DataContext = _librarySelectorViewModel = librarySelectorViewModel;

            PopulateControls();
        }

        /// <summary>
        /// Early returns after a message leave the spinner showing. An exception while building
        /// buttons is reported, and the tabs are then shown anyway.
        /// </summary>
        public async void PopulateControls()
        {
            // Populates one button for each library
            await _librarySelectorViewModel.LoadLibrariesAsync();
            try
            {
                List<ComputeLibrary> libs = new List<ComputeLibrary>();
                try
                {
                    libs = _librarySelectorViewModel.Libraries.ToList();
                }
                catch (Exception e)
                {
                    MessageBox.Show($"Error getting latest libraries: {e}");
                    return;
                }

                // A null or empty result ends population with a message.
                if (libs == null || !libs.Any())
                {
                    MessageBox.Show("Could not retrieve any services!");
                    return;
                }

                var theGrid = this.LibraryGridPublic;

                // dictionary of <libVersionStatusId, List<libraries>>
                Dictionary<int?, List<ComputeLibrary>> statusDict = new Dictionary<int?, List<ComputeLibrary>>();
                foreach (ComputeLibrary lib in libs)
                {
                    // Only the first entry of LibraryVersions decides the tab, and that same entry
                    // supplies the tooltip text.
                    int? status = lib.LibraryVersions[0].LibraryVersionStatusId;
                    if (!statusDict.ContainsKey(status))
                        statusDict[status] = new List<ComputeLibrary>();

                    statusDict[status].Add(lib);
                }

                foreach (KeyValuePair<int?, List<ComputeLibrary>> kvp in statusDict)
                {
                    int? statusId = kvp.Key;
                    List<ComputeLibrary> libsOfStatus = kvp.Value;

                    for (int i = 0; i < libsOfStatus.Count; i++)
                    {
                        ComputeLibrary lib = libsOfStatus[i];

                        // set grid to put button in
                        if (statusId == 1)
                        {
                            theGrid = this.LibraryGridPublic;

                        }
                        else if (statusId == 2)
                        {
                            theGrid = this.LibraryGridBackground;

                        }
                        else if (statusId == 3)
                        {
                            theGrid = this.LibraryGridLabs;

                        }
                        else
                        {
                            theGrid = this.LibraryGridEOL;
                        }

                        // Three buttons per row. For example, i = 4 gives row 1, column 1.
                        int col = i % 3;
                        int row = i / 3;


                        // A 100-high row is added at i = 0, 3, 6 and so on, so the row used below
                        // always exists.
                        if (i % 3 == 0) //add new row definition after 3 lib in previous row
                        {
                            var rowDefinition = new RowDefinition();
                            rowDefinition.Height = new System.Windows.GridLength(100);
                            theGrid.RowDefinitions.Add(rowDefinition);
                        }

                        // gen button
                        TextBox name = new TextBox { FontFamily = new System.Windows.Media.FontFamily("Segoe UI"), FontSize = 20, Text = lib.Name, TextWrapping = TextWrapping.Wrap, Background = System.Windows.Media.Brushes.Transparent, BorderBrush = System.Windows.Media.Brushes.Transparent, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center, IsReadOnly = true, IsEnabled = false };

                        TextBox description = new TextBox { Text = lib.LibraryVersions[0].Description, TextWrapping = TextWrapping.Wrap, Background = System.Windows.Media.Brushes.Transparent, BorderBrush = System.Windows.Media.Brushes.Transparent };
                        // The caps on the tooltip size keep long descriptions wrapped inside a
                        // bounded popup.
                        ToolTip tt = new ToolTip { Content = description, MaxWidth = 400, MaxHeight = 1000 };

                        var b = new Button { VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch, Margin = new Thickness(10), Background = System.Windows.Media.Brushes.White, Content = name, ToolTip = tt };

                        b.Click += LaunchMethodPicker;
                        // LaunchMethodPicker reads the library back from here.
                        b.DataContext = lib;
                        Grid.SetRow(b, row);
                        Grid.SetColumn(b, col);
                        theGrid.Children.Add(b);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show($"Error showing libraries: {e}");
            }

            // change visibility
            this.Spinner.Visibility = Visibility.Hidden;
            this.libraryTabControl.Visibility = Visibility.Visible;
        }


        private async void LaunchMethodPicker(object sender, RoutedEventArgs e)
        {
            if (!inProgress)
            {
                inProgress = true;
                try
                {
                    // retrieves methods from Connect
                    ComputeLibrary lib = (sender as Button).DataContext as ComputeLibrary;
                    // The wait cursor stays in place until the finally block clears it.
                    Mouse.OverrideCursor = Cursors.Wait;
                    // The first version's id is used, matching the one shown on the button.
                    ComputeLibraryVersion libVer = await Cached.GetOrUpdateLibraryVersionAsync(Client.Connection, lib.LibraryVersions[0].LibraryVersionId); //note - this currently caches results

                    // Used during testing to ignore errors
                    if (this.NavigationService != null)
                    {
                        // Passing msm lets the function page report its selection to the main
                        // window.
                        this.NavigationService.Navigate(new FunctionSelector(libVer, this.msm));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error getting the library: {ex.Message}");
                }
                finally
                {
                    // Resetting in finally re-enables clicks even after an error.
                    Mouse.OverrideCursor = null;
                    inProgress = false;
                }
            }

        }

        private void LaunchCalcIdPicker(object sender, RoutedEventArgs e)
        {
            // Navigates to CalcIdSelector, passing msm on.
            this.NavigationService.Navigate(new CalcIdSelector(this.msm));
        }
    }
}
