/*
 * Decides when a licensed user is asked for feedback, using a show count and a next-show time kept
 * in the controller's persisted incentive state.
 */
using System;
using Serilog;

namespace FileJuggler
{
    public class SalesIncentives
    {
        private readonly FileJugglerCore.Controller controller;
        private readonly FileJugglerNotificationIcon notificationIcon;
        private readonly LicenseHelper licence;
        private const string EvaluationInfo = "File Juggler is free to try for 30 days, but you must buy a license for continued use.";
        private readonly FileJugglerCore.State.LiteDb.LiteDbIncentivesState state;

        public SalesIncentives(FileJugglerCore.Controller controller, FileJugglerNotificationIcon notificationIcon, LicenseHelper licenceHelper)
        {
            this.controller = controller;
            this.notificationIcon = notificationIcon;
            this.licence = licenceHelper;
            state = controller.ControllerState.Incentives;
        }

        public void WindowClose()
        {
            // Checked on every window close, but the state limits how often the balloon actually
            // appears.
            if (ShowFeedbackLicensed())
            {
                notificationIcon.ShowFeedbackLicened();
            }
        }

        public void Startup()
        {
            if (!licence.IsLicensed)
            {
                var days = licence.CurrentTrialDays;
            }
        }


        /// <summary>
        /// Passes only for licensed users whose count is at most 3 and whose next-show time has
        /// passed. Counts 0 to 3 pass, so the prompt appears at most four times, each at least
        /// seven days after the last. The state is advanced whenever this returns true.
        /// </summary>
        private bool ShowFeedbackLicensed()
        {
            if (licence.IsLicensed && state.FeedbackLicenseShowCount <= 3 && DateTime.Now > state.NextFeedbackLicensedShow)
            {
                state.FeedbackLicenseShowCount++;
                state.NextFeedbackLicensedShow = DateTime.Now.AddDays(7);
                return true;
            }
            return false;
        }
    }
}
