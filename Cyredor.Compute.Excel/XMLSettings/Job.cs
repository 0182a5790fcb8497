/*
 * Manages a job number stored through CustomXML and looked up by the current user name.
 * CheckJobNumberValidity is the entry point: it asks GetJobNumberStatus whether the stored number
 * is missing, older than 30 days or saved for another folder. If so, JobNumberUI opens either the
 * selector (SetJobNumberUI) or a yes/no prompt (ConfirmJobNumberUI). Both save through
 * CustomXML.Write with the current folder and time, after which the number is re-read into the
 * static CurrentJobNumber cache.
 */
using System;
using System.Collections.Generic;
using static Cyredor.Compute.DesktopUtils.Logging;

namespace Cyredor.Compute.Excel.XMLSettings
{
    public class Job : IXMLSetting<string>
    {
        public string Name { get; } = "JobNumber";
        public string Default { get; }
        public string Value { get; set; }
        public string SettingsMessage { get; set; } = "";

        /// <summary>
        /// Default props; the save paths replace the whole dictionary with the folder and timestamp
        /// that GetJobNumberStatus reads back by these keys.
        /// </summary>
        public Dictionary<string, object> AdditionalProps { get; set; } = new Dictionary<string, object>()
        {
            {"WorkbookPath", ""},
            {"UpdatedAt", DateTime.MinValue}
        };

        /// <summary>
        /// Process-wide cache; once it holds a non-empty number, CheckJobNumberValidity returns at
        /// once without rechecking.
        /// </summary>
        public static string CurrentJobNumber = string.Empty;

        [ExcelDna.Integration.ExcelFunction(Name = "DrameZo.Job.ReadWorkbookJobNumber", Description = "Reads the current job number set within the workbook")]
        public static string ReadWorkbookJobNumber()
        {
            // A missing number comes back as null and is returned to Excel as an empty string.
            var result = TryGetJobNumber();
            if (string.IsNullOrEmpty(result))
            {
                return "";
            }
            else
            {
                return result;
            }


        }

        /// <summary>
        /// Accepts only ASCII '0' to '9'; an empty string passes as true.
        /// </summary>
        private static bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Entry point for the job number UI. 
        /// </summary>
        public static void CheckJobNumberValidity(string currentFolder)
        {
            if (!string.IsNullOrEmpty(CurrentJobNumber))
            {
                return;
            }

            if (GetJobNumberStatus(currentFolder) != JobNumberStatus.Valid)
            {
                JobNumberUI(currentFolder);
            }

            // Re-read after any dialog; if the user cancelled and nothing is stored this is null,
            // and the next call runs the check again.
            CurrentJobNumber = TryGetJobNumber();
        }

        public static JobNumberStatus GetJobNumberStatus(string currentFolder)
        {
            var dict = CustomXML.ReadAdditionalProps<string>(ConfigXML.Job);

            // No stored props means no job number has been saved, giving status None.
            if (dict == null)
            {
                return JobNumberStatus.None;
            }

            // Values come back as JValue and are unwrapped by cast; Days counts whole days, so 30
            // days 23 hours is not stale while 31 days is. Staleness is tested before the folder.
            if ((DateTime.Now - (DateTime)(Newtonsoft.Json.Linq.JValue)dict["UpdatedAt"]).Days > 30)
            {
                return JobNumberStatus.Stale;
            }

            // The folder must match the saved path exactly, as an ordinal string comparison.
            if (currentFolder != (string)(Newtonsoft.Json.Linq.JValue)dict["WorkbookPath"])
            {
                return JobNumberStatus.DifferentFolder;
            }
            return JobNumberStatus.Valid;
        }

        public static string TryGetJobNumber()
        {
            dynamic stored;
            try
            {
                var storedJobNumbers = CustomXML.ReadAllStoredData();
                var username = ExcelResources.UserName;
                stored = storedJobNumbers[username];
            }
            catch
            {
                // Any failure reading the data or finding the user's entry is treated as no job
                // number.
                stored = null;
            }

            if (stored == null)
            {
                return null;
            }

            // Resolved at run time through dynamic and outside the try, so a failure here goes to
            // the caller.
            return stored.JobNumber;
        }

        public static void JobNumberUI(string currentFolder)
        {
            try
            {
                var status = GetJobNumberStatus(currentFolder);

                if (status == JobNumberStatus.Valid)
                {
                    return;
                }

                //this check deals with the initial state where you don't ache the file before
                if (status == JobNumberStatus.None)
                {
                    // The shortcut flag skips the selector when a number is already stored for
                    // this user.
                    SetJobNumberUI(currentFolder, true); //just open the UI for them to set the jobnumber`
                    return;
                }

                var currentStoredJn = TryGetJobNumber();
                // Stale and DifferentFolder both ask the user to confirm the stored number for the
                // current folder.
                if (status == JobNumberStatus.Stale)
                {

                    ConfirmJobNumberUI(currentStoredJn,
                        $"The path for this workbook has changed since you last entered a job number, is '{currentStoredJn}' still the right job number to use?",
                        currentFolder);
                    return;

                    
                }

                if (status == JobNumberStatus.DifferentFolder)
                {
                    ConfirmJobNumberUI(currentStoredJn,
                        $"The path for this workbook has changed since you last entered a job number, is '{currentStoredJn}' still the right job number to use?",
                        currentFolder);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "JobNumberUI problem");
                throw ex;
            }
            //should never hit this
        }

        public static void SetJobNumberUI(string currentFolder, bool shortcutIfPresent = false)
        {
            try
            {
                string currentStoredJn = TryGetJobNumber();
                if (shortcutIfPresent && !string.IsNullOrEmpty(currentStoredJn))
                {
                    return;
                }

                Logger.Information($"Opening job number selector. Current job number: '{currentStoredJn ?? "<none>"}'.");
                // The selector starts from the stored number and receives
                // CustomXML.ClearUserJobNumber to call.
                var jnUI = new DesktopUtils.JobNumberSelector(currentStoredJn, null, CustomXML.ClearUserJobNumber);

                // ShowDialog returns a nullable bool; only true saves, so cancelling or closing
                // leaves the stored data unchanged.
                if (jnUI.ShowDialog() == true)//modal dialog
                {
                    string jn = jnUI.JobCode;
                    ConfigXML.Job.Value = jn;
                    ConfigXML.Job.AdditionalProps = new Dictionary<string, object>()
                    {
                        {"WorkbookPath", currentFolder},
                        {"UpdatedAt", DateTime.Now}
                    };

                    // Value and props are set on the shared ConfigXML.Job before Write persists
                    // them, giving status Valid until 30 days pass or the folder changes.
                    CustomXML.Write(ConfigXML.Job);
                    Logger.Information($"Job number '{jn}' saved successfully for workbook '{currentFolder}'.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "SetJobNumberUI problem");
                throw ex;
            }
        }

        public enum JobNumberStatus
        {
            Valid,
            Stale,
            DifferentFolder,
            None
        }

        public static void ConfirmJobNumberUI(string tentativeJn, string confirmMessage, string currentFolder)
        {
            try
            {
                // Status is re-checked so a number made valid meanwhile needs no prompt.
                if (GetJobNumberStatus(currentFolder) == JobNumberStatus.Valid)
                {
                    return;
                }

                var change = new DesktopUtils.UI.SimpleMessageBox(confirmMessage);
                if (change.ShowDialog() == true)
                {
                    ConfigXML.Job.Value = tentativeJn;
                    // The folder and a fresh timestamp are written with the number, as the selector does.
                    ConfigXML.Job.AdditionalProps = new Dictionary<string, object>()
                    {
                        {"WorkbookPath", currentFolder},
                        {"UpdatedAt", DateTime.Now}
                    };
                    CustomXML.Write(ConfigXML.Job);
                }
                else
                {
                    // Declining the prompt opens the selector without the shortcut, so the user
                    // picks a new number.
                    SetJobNumberUI(currentFolder);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "ConfirmJobNumberUI problem");
                throw ex;
            }
        }
    }
    
    /// <summary>
    /// Holds a job number with the workbook path and update time it was saved for.
    /// </summary>
    public class StoredJobNumber
    {
        public string JobNumber { get; set; }
        public string WorkbookPath { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
