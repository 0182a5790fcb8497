/*
 * A dialog for picking a job code. It searches jobs remotely as the user types and lists recent
 * jobs read from a JSON file under local application data. Choosing a job stamps it as last used,
 * rewrites that file, sets JobCode and closes the dialog with a true result. _recentJobs is shared
 * by the load at construction, the displayed recent list and the write on selection. Optional
 * constructor arguments show the current job number and enable a clear button.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.IO;
using System.Diagnostics;

using Cyredor.Compute.DesktopUtils.Api;
using Cyredor.Compute.DesktopUtils.Data;
using Cyredor.Compute.DesktopUtils.UI;

namespace Cyredor.Compute.DesktopUtils
{
    public partial class JobNumberSelector : Window
    {

        // various
        DebounceDispatcher debounceTimer = new DebounceDispatcher();
        public string JobCode { get; set; }

        /// <summary>
        /// One file per user profile, shared by every instance of this dialog.
        /// </summary>
        private string _recentJobPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Cyredor\Compute\recentJobs.json");
        /// <summary>
        /// Contains and Remove use Job's own equality, so whether a reselected job replaces its old
        /// entry depends on how Job compares.
        /// </summary>
        private HashSet<Job> _recentJobs = new HashSet<Job>();
        private Action ClearJobnumberAction { get; set; }

        public JobNumberSelector(string jn = null, string jnName = null, Action clearJobNumber = null)
        {
            InitializeComponent();
            Loaded += Window_Loaded;

            if (jn != null)
                CurrentJn.Content = jn;

            if (clearJobNumber != null)
            {
                // The clear button is only made visible when an action is supplied, which is what
                // lets ClearJobNumber call it without a null check.
                ClearJobnumberAction = clearJobNumber;
                clearJn.Visibility = Visibility.Visible;
            }

            InitialiseRecentJobs();

        }

        private void InitialiseRecentJobs()
        {
            FindRecentJobs();
            // The count is also zero when the file is missing or cannot be parsed, since
            // FindRecentJobs leaves an empty set then.
            if (_recentJobs.Count == 0)
            {
                // no recent jobs, so collapse the recent job list
                RecentJobListLabel.Visibility = Visibility.Collapsed;
                RecentJobList.Visibility = Visibility.Collapsed;
            }
            else
            {
                // show recent jobs
                List<Job> theList = _recentJobs.OrderByDescending(x => x.LastUsed).ToList();
                foreach (var job in theList)
                {
                    RecentJobList.Items.Add(new JobInfoCard(job));
                }
            }
        }

        private void FindRecentJobs ()
        {
            //Reset recent jobs list
            _recentJobs = new HashSet<Job>();

            //Deserialise file
            try
            {
                string readText = File.ReadAllText(_recentJobPath);
                // Any read or parse exception leaves the empty set made by the reset above.
                _recentJobs = JsonConvert.DeserializeObject<HashSet<Job>>(readText);
            }
            catch 
            {
                // No recent job file. We'll create one later.
                return;
            }

        }

        private void WriteRecentJobs()
        {
            // Serialise recent job data
            try
            {
                // Write failures are swallowed, so selecting a job still closes the dialog even if
                // history cannot be saved.
                string jsonString = JsonConvert.SerializeObject(_recentJobs);
                File.WriteAllText(_recentJobPath, jsonString);
            }
            catch
            {
                return;
            }

        }

        private void SearchPhrase_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // show progress bar and hide other controls only
            this.progress.Visibility = Visibility.Visible;
            this.JobList.Visibility = Visibility.Collapsed;
            this.noitems.Visibility = Visibility.Collapsed;

            // The longer interval of 750 spaces out the remote calls made by ADS.GetJobs.
            debounceTimer.Debounce(
                        interval: 750,
                        action: async parm =>
                        {
                            var phrase = this.SearchPhrase.Text;
                            // The phrase is captured before the await so it can be compared with
                            // the text once results arrive.
                            var jobs = await ADS.GetJobs(phrase);
                            // a search overtaken by a newer phrase shows nothing
                            if (phrase != this.SearchPhrase.Text) return;
                            // Results replace the list instead of appending to it.
                            this.JobList.Items.Clear();
                            ShowList(jobs);
                        },
                        param: null
                    );
        }

        private void ShowList(List<Job> jobs)
        {
            // On null the list stays cleared and the progress indicator stays visible.
            if (jobs != null)
            {
                foreach (var job in jobs)
                {
                    this.JobList.Items.Add(new JobInfoCard(job));
                }

                if (this.JobList.Items.Count >= 1)
                {
                    this.progress.Visibility = Visibility.Collapsed;
                    this.JobList.Visibility = Visibility.Visible;
                    // Scrolls back to the first result after a new search.
                    this.JobList.ScrollIntoView(this.JobList.Items[0]);
                }

                else
                {
                    this.progress.Visibility = Visibility.Collapsed;
                    this.noitems.Visibility = Visibility.Visible;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.SearchPhrase.Focus();
        }

        private void JobList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // When no item was added, such as after the list is cleared, the index throws and
                // the empty catch leaves the dialog open.
                var selected = e.AddedItems[0] as JobInfoCard;
                var job = selected.Job;

                // update recent job list with this job
                job.LastUsed = DateTime.Now;
                this.JobCode = job.JobCode;
                // Removing then adding makes the set hold the entry carrying the new LastUsed.
                if (_recentJobs.Contains(job))
                    _recentJobs.Remove(job);

                _recentJobs.Add(job);
                WriteRecentJobs();
                // Setting DialogResult closes a window shown with ShowDialog and reports true to
                // the caller.
                this.DialogResult = true;
            }
            catch { }
        }

        private void ClearJobNumber(object sender, RoutedEventArgs e)
        {
            ClearJobnumberAction();
            CurrentJn.Content = "";
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the operating system open the URI with its default handler.
            ProcessStartInfo newProcess = new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true };
            Process.Start(newProcess);
            // Marking the event handled stops further navigation handling of the link.
            e.Handled = true;
        }
    }
}
