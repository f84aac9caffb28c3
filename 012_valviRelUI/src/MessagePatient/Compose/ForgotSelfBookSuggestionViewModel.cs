/*
 * Backs a suggestion with two choices, adding a booking link or sending anyway. Each command first
 * reports the matching result to the close callback passed to the constructor, then logs its own
 * self-book analytics event. A fixed help-page address is exposed for a learn-more link.
 */
using System;
using System.Windows.Input;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Services;

namespace valviRel.UI.MessagePatient.Compose
{
    public class ForgotSelfBookSuggestionViewModel : ViewModelBase
    {
        /// <summary>
        /// Static, so every instance of this view model logs through one tracker.
        /// </summary>
        private static readonly SelfBookTracker _analyticsSelfBookTracker = DesktopAnalytics.Tracker.SelfBook();

        public ICommand AddBookingLinkCommand { get; }

        public ICommand SendCommand { get; }

        public Uri LearnMoreUri { get; }

        public ForgotSelfBookSuggestionViewModel(Action<ForgotSelfBookSuggestionResult> onCloseCallback)
        {
            AddBookingLinkCommand = new RelayCommand(() =>
            {
                // The callback runs before tracking, so if the callback throws, the analytics
                // event is not logged.
                onCloseCallback(ForgotSelfBookSuggestionResult.AddBookingLink);
                _analyticsSelfBookTracker.TrackBookExperimentLinkAdd();
            });

            SendCommand = new RelayCommand(() =>
            {
                onCloseCallback(ForgotSelfBookSuggestionResult.Send);
                _analyticsSelfBookTracker.TrackBookExperimentSendContinue();
            });

            LearnMoreUri =
                new Uri(
                    "https://help.example/en/articles/self-book-an-overview-of-how-to-send-booking-links-to-patients");
        }
    }
}
