/*
 * Code-behind for the compose send bar that only reports analytics: the save-to-record checkbox's
 * new state when it is clicked, and the opening of the schedule options.
 */
using System.Windows;
using System.Windows.Controls;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Services;

namespace valviRel.UI.MessagePatient.Compose
{
    public partial class SendBarView : UserControl
    {
        private readonly AnalyticsComposeTracker _composeTracker = DesktopAnalytics.Tracker.Compose();

        public SendBarView()
        {
            InitializeComponent();
        }

        private void ShouldSaveToRecordCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Reads OriginalSource, so only clicks whose source is a CheckBox with a definite
            // checked state are tracked; an indeterminate state is skipped.
            CheckBox clickedCheckBox = e.OriginalSource as CheckBox;
            if (clickedCheckBox != null && clickedCheckBox.IsChecked != null)
            {
                _composeTracker.TrackToggleSaveToRecordCheckBox(clickedCheckBox.IsChecked.Value);   
            }
        }

        private void OnToggleDropdownButtonClicked()
        {
            _composeTracker.TrackOpenedScheduleOptions();
        }
    }
}
