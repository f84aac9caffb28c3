/*
 * Backs a notification popup that collects patient-thread notifications and summarises them as a
 * headline and a link text. The constructor seeds the list with one notification. AddNotification
 * replaces any entry with the same UniqueId, and RemoveNotificationsForPatient drops entries that
 * match a ticket identity. After each change the text is recalculated, or the window is closed
 * through the supplied callback once the list is empty. Clicking passes a snapshot of the list to
 * fnViewItems and records that the popup was opened, which Dispose uses to decide whether to track
 * an explicit close.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared;
using valviRel.Shared.Classes;
using Serilog;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using static valviRel.ServiceLayer.Services.DesktopAnalytics;

namespace valviRel.UI.PatientThread
{
    public class PatientThreadNotificationViewModel : ViewModelBase, IPatientThreadNotificationViewModel, IDisposable
    {
        private readonly Action _fnCloseWindow;

        private string _display;
        private string _linkDisplay;
        /// <summary>
        /// Set only by the click command. Dispose reads it to tell a click apart from a dismissal.
        /// </summary>
        private bool _notificationWasOpened;
        
        private readonly List<PatientThreadNotification> _notifications = new List<PatientThreadNotification>();
        /// <summary>
        /// Static, so one tracker is shared by every popup instance.
        /// </summary>
        private static readonly AnalyticsPatientThreadTracker _tracker = Tracker.PatientThread();
        
        public PatientThreadNotificationViewModel(PatientThreadNotification initial,
                                                  Func<ImmutableArray<PatientThreadNotification>, Task> fnViewItems,
                                                  Action fnCloseWindow)
        {
            _fnCloseWindow = fnCloseWindow;
            // The initial item must be in the list before the display is calculated, because
            // _CalculateDisplay throws when the list is empty.
            _notifications.Add(initial);
            (_display, _linkDisplay) = _CalculateDisplay();

            Command = new AsyncRelayCommand(() =>
            {
                _notificationWasOpened = true;
                _tracker.TrackClickedNotification();
                // The immutable copy is taken at click time, so later adds or removes do not
                // change what fnViewItems received.
                return fnViewItems(_notifications.ToImmutableArray());
            });
        }

        public string Display
        {
            get => _display;
            private set => SetProperty(ref _display, value);
        }

        public string LinkDisplay
        {
            get => _linkDisplay;
            private set => SetProperty(ref _linkDisplay, value);
        }

        public ICommand Command { get; }
        public Brush BackgroundBrush => BrushesHelper.GreyScale.Cloud;
        public Brush LinkBrush => BrushesHelper.PrimaryBlue;

        public void AddNotification(PatientThreadNotification notification)
        {
            // Entries with the same UniqueId are removed before the add, so a re-sent notification
            // replaces its old entry. For example, two entries, one of them re-sent, still gives a
            // count of two, and the new one goes to the end.
            _notifications
                .FilterToImmutableList(x => x.UniqueId == notification.UniqueId)
                .ForEachFunc(_notifications.Remove);
            _notifications.Add(notification);
            _OnNotificationsChanged();
        }

        public void RemoveNotificationsForPatient(PatientTicketIdentity ticketIdentity)
        {
            var tokill = _notifications.FilterToImmutableList(x => x.MatchesIdentity(ticketIdentity));
            // Returning early skips the recalculation, and it also avoids calling fnCloseWindow
            // again when the list is already empty.
            if (tokill.IsEmpty)
            {
                return;
            }
            
            tokill.ForEach(x => _notifications.Remove(x));
            _OnNotificationsChanged();
        }

        public void Dispose()
        {
            // Disposal without a prior click is tracked as an explicit close.
            if (!_notificationWasOpened)
            {
                _tracker.TrackExplicitlyClosedNotification();
            }
        }

        private void _OnNotificationsChanged()
        {
            // An empty list closes the window instead of recalculating, which would throw in
            // _CalculateDisplay.
            if (_notifications.None())
            {
                _fnCloseWindow();
                return;
            }
            
            (Display, LinkDisplay) = _CalculateDisplay();
        }

        private (string display, string linkDisplay) _CalculateDisplay()
        {
            // One notification gets its own wording. Two or more get a count addressed to the
            // newest notification's current user; three entries give "Hi <first name>, you have 3
            // new messages".
            switch (_notifications.Count)
            {
                case 0: throw new Exception("Empty notifications - cannot generate display");
                case 1:
                    // _GetDisplay returns null for an unexpected type or a failed cast, and the
                    // generic text is used instead.
                    return (display: _GetDisplay(_notifications[0]) ?? "You have a new message",
                            linkDisplay: "View message");
                default:
                    // The notification with the latest Time decides whose name appears in the
                    // greeting.
                    var first = _notifications.OrderByDescendingSafe(x => x.Time).First();
                    var currentUser = _CurrentUserDisplay(first.CurrentUser);
                    return (display: $"Hi {currentUser}, you have {_notifications.Count} new messages",
                            linkDisplay: "View messages");
            }
        }

        private static string _GetDisplay(PatientThreadNotification single)
        {
            var note = single.Note;
            switch (note.Type)
            {
                case PatientThreadContentType.Note:
                    var sender = note.GetSenderDisplay();
                    // A notification 30 seconds old reads "just messaged"; one two minutes old
                    // reads "has messaged".
                    var timeSince = DateTime.Now - single.Time < TimeSpan.FromMinutes(1) ? "just" : "has";
                    // Each unread folder is described by DescribeContext, repeated descriptions
                    // are dropped, and the rest are joined with ", " and a final " and ".
                    var ctx = single.UnreadFolderContexts.Select(DescribeContext).DistinctSafe().ToSeperatedStringDifferentFinal(", ", " and ");
                    return $"{sender} {timeSince} messaged {ctx}";
                case PatientThreadContentType.MessageNoteLink:
                    // The other types build their own text. The as-cast yields null when the note
                    // is not the expected subclass, which leads to the generic fallback.
                    return (note as PatientThreadMessageNoteLink)?.GetNotificationDisplay();
                case PatientThreadContentType.Florey:
                    return (note as PatientThreadFlorey)?.GetNotificationDisplay();
                case PatientThreadContentType.TicketEvent:
                    return (note as PatientThreadStateChange)?.GetNotificationDisplay();
                case PatientThreadContentType.PatientInitiated:
                    return (note as PatientThreadPatientInitiated)?.GetNotificationDisplay();
                default:
                    // Unknown types are logged and return null, so the caller shows its fallback
                    // text.
                    Log.Error("Unexpected note type for notification: {type} {Id}", note.Type, note.ServerId);
                    return null;
            }
        }

        private static string DescribeContext(PatientThreadFolder f)
        {
            switch (f.ViewType)
            {
                case FolderViewType.UserGroupInbox:
                    // Group inboxes are named by EntityName, or empty if it is null. Every other
                    // folder type reads "you".
                    return f.EntityName ?? string.Empty;
                default:
                    return "you";
            }
        }
        
        private static string _CurrentUserDisplay(PatientThreadUser currentUser)
        {
            var (_, firstName, _, _) = PersonNameParser.SplitName(currentUser.Name);
            // The full name is used when the parsed first name is blank or only one character
            // long, such as an initial.
            return firstName.IsNullEmptyOrWhiteSpace() || firstName.Length <= 1  
                       ? currentUser.Name
                       : firstName;
        }
    }
}
