/*
 * A window that hosts the selector pages in its frame. Once loaded, it navigates to a
 * LibrarySelector built from the given library service and warning message. The pages call
 * SetCalc, which stores the calc and sets a true dialog result so the caller can read
 * SelectedCalc.
 */
using Cyredor.Compute.DesktopUtils.Services;
using System;
using System.Windows;
using System.Windows.Controls;
using ComputeCalc = Cyredor.Compute.Models.Calc;

namespace Cyredor.Compute.DesktopUtils
{
    public partial class MethodSelectorMain : Window
    {
        private readonly ILibraryService _libraryService;
        private readonly string _warningMessage;

        public ComputeCalc SelectedCalc { get; set; }

        public MethodSelectorMain(string name, Version v, ILibraryService libraryService, string warningMessage)
        {
            InitializeComponent();

            Title = $"Compute for {name} {v.Major}.{v.Minor}.{v.Build}";

            _libraryService = libraryService;
            Loaded += WhenLoaded;
            _warningMessage = warningMessage;
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            // The first page is created at Loaded rather than in the constructor.
            frame.NavigationService.Navigate(new LibrarySelector(this, new ViewModels.LibrarySelectorViewModel(_libraryService, _warningMessage)));
        }

        public void SetCalc(ComputeCalc theCalc)
        {
            SelectedCalc = theCalc;
            // Setting DialogResult closes the dialog after the calc is stored.
            this.DialogResult = true;
        }

    }
}
