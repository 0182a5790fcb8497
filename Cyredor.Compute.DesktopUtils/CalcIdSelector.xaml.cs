/*
 * Lets the user type a calculation id, previews the matching calculation and submits it to the
 * owning MethodSelectorMain. Preview and submit both fetch through GetCalc. The preview also
 * fetches the library version to fill CalcDetails, and failures on either path are shown in
 * CalcDetails.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Cyredor.Compute.DesktopUtils;
using Cyredor.Compute.Connect;
using Cyredor.Compute.Models;

namespace Cyredor.Compute.DesktopUtils
{
    /// <summary>
    /// Page for manual selection of Calc by Id.
    /// </summary>
    public partial class CalcIdSelector : Page
    {
        private MethodSelectorMain msm;

        public CalcIdSelector(MethodSelectorMain msm)
        {
            this.msm = msm;
            InitializeComponent();
        }

        /// <summary>
        /// Runs on each text change, so it fetches again for every keystroke; any exception,
        /// including one from the library version lookup, becomes the details text.
        /// </summary>
        private async void LoadCalcDetails(object sender, TextChangedEventArgs e)
        {
            try
            {
                var calc = await GetCalc();
                CalcDetails.Text = await CalcDescription(calc);
            }
            catch (Exception ex)
            {
                CalcDetails.Text = ex.Message;
            }
        }

        /// <summary>
        /// The io flag goes straight to GetCalcAsync; only SubmitCalc sets it.
        /// </summary>
        private async Task<Calc> GetCalc(bool io = false)
        {
            var idstring = UserCalcId.Text;

            // Check is digits only
            if (!IsDigitsOnly(idstring))
            {
                throw new ArgumentException("CalcId should only contain numbers");
            }

            // Check pulling calc
            Calc calc;
            try
            {
                // An empty box passes the digit check, but Convert.ToInt32 then throws, as it also
                // does for 99999999999, which overflows int; both cases read as no calculation
                // found.
                calc = await Call.GetCalcAsync(Client.Connection, Convert.ToInt32(idstring), io);
            }
            catch
            {
                throw new ArgumentException("No calculation with that ID found");
            }

            return calc;
        }

        private async Task<string> CalcDescription(Calc calc)
        {
            var libver = await Call.GetLibraryVersionAsync(Client.Connection, calc.LibraryVersionId, true, false, false);
            StringBuilder sb = new StringBuilder();
            SbAppendSafe(sb, "CalcId", calc.CalcId);
            sb.AppendLine();
            SbAppendSafe(sb, "Name", calc.Name);
            sb.AppendLine();
            SbAppendSafe(sb, "Description", calc.Description);
            sb.AppendLine();
            SbAppendSafe(sb, "Library", libver.Library.Name);
            sb.AppendLine();
            SbAppendSafe(sb, "LibraryVersion", libver.Version);
            return sb.ToString();
        }

        /// <summary>
        /// Skips null or empty values, so a calculation with no description gets no Description
        /// line, though the AppendLine that follows in CalcDescription still adds its blank line.
        /// </summary>
        private void SbAppendSafe(StringBuilder sb, string key, object data)
        {
            string value = data?.ToString();
            if (!string.IsNullOrEmpty(value))
            {
                sb.AppendLine($"{key}: {value}");
            }
        }

        /// <summary>
        /// Accepts only ASCII 0 to 9, so signs and spaces fail; an empty string returns true.
        /// </summary>
        private bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// An invalid ID shows its message in the details, as the preview lookup does.
        /// </summary>
        private async void SubmitCalc(object sender, RoutedEventArgs e)
        {
            try
            {
                var calc = await GetCalc(true);
                // Only ArgumentException is caught, which is the type GetCalc uses for both of its
                // failures.
                this.msm.SetCalc(calc);
            }
            catch (ArgumentException ex)
            {
                CalcDetails.Text = ex.Message;
            }
        }

        private void BackToLibraries(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
