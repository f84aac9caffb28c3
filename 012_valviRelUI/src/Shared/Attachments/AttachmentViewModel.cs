/*
 * Backs one attachment in a message being composed: either an uploaded document or a generated
 * link (patient response, Florey, video, appointment booking or NhsChoices). The static factories
 * build each link kind from the public constructor's neutral defaults, then override header text,
 * icons, colours and remove behaviour in object initialisers. A document starts in Loading and
 * later moves to the loaded state through DisplayInLoadedState, or to the error state through one
 * of the two error methods. Each of these rewrites the brushes, icons and text and reports to one
 * shared analytics tracker. Nearly every property raises change notifications through SetProperty
 * so that bound views restyle as the state moves on.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.Shared.Attachments;
using ServiceLayerAttachment = valviRel.Shared.Attachments.Attachment;

namespace valviRel.UI.Shared.Attachments
{
    public class AttachmentViewModel : ViewModelBase, IAttachmentViewModelForDesigner, IAttachmentViewModel
    {
        /// <summary>
        /// Documents start in Loading while they upload, and links start in Successful because
        /// nothing has to load. Unsuccessful switches on IsInErrorState and the red styling.
        /// </summary>
        public enum AttachmentLoadingState
        {
            Loading,
            Successful,
            Unsuccessful
        }

        /// <summary>
        /// Placeholder link line used by the patient response, Florey, video and booking links and
        /// by loaded documents. NhsChoices links show their id instead.
        /// </summary>
        private const string _defaultLinkText = "[link will autogenerate here]";
        /// <summary>
        /// Analytics context passed by every static factory. Documents built through the public
        /// constructor carry whatever context their caller gives.
        /// </summary>
        private const string _messagePatientContext = "Message patient";
        private AttachmentLoadingState _loadingState;
        private ServiceLayerAttachment _attachment;
        /// <summary>
        /// Passed unchanged to every tracker call made by this instance.
        /// </summary>
        private readonly string _context;
        private string _attachmentSize;
        private string _attachmentName;
        private bool _isRemoveDisplayed;
        private bool _isPreviewEnabled;
        private string _selectedSlotType;
        private string _targetOdsName;
        private string _patientResponseTimeLimitMessage;
        private string _appointmentTypeDescription;
        private ICommand _previewAttachmentCommand;
        private bool _isSpecificClinicianEnabled;
        /// <summary>
        /// Shared by SpecificClinicianText and _CreateSelfBookMessage so both show the same
        /// wording.
        /// </summary>
        private const string _specificClinicianEnabledText = ", patients can view clinician names.";
        private ImageSource _composeAttachmentIcon;
        private ImageSource _attachmentIcon;
        private SolidColorBrush _textColour;
        private SolidColorBrush _backgroundColour;
        private SolidColorBrush _borderColour;
        private SolidColorBrush _removeLinkBackgroundColour;
        private ImageSource _removeLinkIcon;
        private string _headerText;
        private string _linkText;
        private SolidColorBrush _composeTextColour;
        private SolidColorBrush _composeBackgroundColour;
        private SolidColorBrush _composeBorderColour;
        private bool _isRemoveButtonEnabled;
        private string _clinicianNames;
        private string _availabilityRestriction;
        private string _selfBookMessage;

        private static readonly SolidColorBrush _whiteBrush = BrushesHelper.GreyScale.White;
        /// <summary>
        /// Built once and shared by all instances. The error state builds its own red cross icon
        /// instead of using this one.
        /// </summary>
        private static readonly ImageSource _staticRemoveIcon = SvgIconsHelper.GetIcon("Line.Cross", BrushesHelper.Red.Intensity130);
        /// <summary>
        /// A single tracker shared by every instance, created when the class is first used.
        /// </summary>
        private static readonly AnalyticsAttachmentsTracker _tracker = ServiceLayer.Services.DesktopAnalytics.Tracker.Attachments();

        /// <summary>
        /// Passes no remove callback and isRemoveEnabled false, so RemoveLinkCommand is null and no
        /// remove button is shown. Preview is off, and only this kind sets
        /// PatientResponseTimeLimitMessage.
        /// </summary>
        public static AttachmentViewModel CreatePatientResponseAttachment(string id, string attachmentName) => new AttachmentViewModel(id, attachmentName, null, false, string.Empty, _messagePatientContext, LinkType.PatientResponse)
        {
            PreviewAttachmentCommand = null,
            IsPreviewEnabled = false,
            HeaderText = "TO RESPOND, PLEASE FOLLOW THIS LINK",
            ComposeAttachmentIcon = SvgIconsHelper.GetIcon("Line.Reply", BrushesHelper.GreyScale.Night),
            LinkText = _defaultLinkText,
            PatientResponseTimeLimitMessage = "This link will be available for 7 days from the day it's sent",
        };

        /// <summary>
        /// Fixed id and name with the remove button shown and enabled. No remove callback is
        /// passed, so RemoveLinkCommand is null.
        /// </summary>
        public static AttachmentViewModel CreateFloreyAttachment() => new AttachmentViewModel("FloreyId", "Florey", null, true, string.Empty, _messagePatientContext, LinkType.Florey)
        {
            PreviewAttachmentCommand = null,
            IsPreviewEnabled = false,
            HeaderText = "PLEASE COMPLETE THIS QUESTIONNAIRE",
            ComposeAttachmentIcon = SvgIconsHelper.GetIcon("Line.Survey", BrushesHelper.GreyScale.Night),
            LinkText = _defaultLinkText,
            IsRemoveButtonEnabled = true,
        };

        /// <summary>
        /// Same shape as the Florey link: a fixed id and name, with remove shown and enabled but no
        /// remove callback.
        /// </summary>
        public static AttachmentViewModel CreateVideoAttachment() => new AttachmentViewModel("VideoId", "Video", null, true, string.Empty, _messagePatientContext, LinkType.Video)
        {
            PreviewAttachmentCommand = null,
            IsPreviewEnabled = false,
            HeaderText = "TO JOIN, PLEASE FOLLOW THIS LINK",
            ComposeAttachmentIcon = SvgIconsHelper.GetIcon("Line.Video", BrushesHelper.GreyScale.Night),
            LinkText = _defaultLinkText,
            IsRemoveButtonEnabled = true,
        };

        /// <summary>
        /// Builds the booking link. The three text helpers run first, so the separate
        /// ClinicianNames and AvailabilityRestriction values match the text folded into
        /// SelfBookMessage. The remove lambda ignores its view model argument and calls
        /// fnRemoveLink. The name is shown in bold as "Slot type: " followed by the slot type.
        /// </summary>
        public static AttachmentViewModel CreateAppointmentBookingAttachment(
            bool isTelephone,
            string selectedSlotType,
            string expiryText,
            Action fnRemoveLink,
            bool isSpecificClinicianEnabled,
            string targetOdsName,
            ImmutableArray<ImmutableArray<string>>? clinicianNames,
            (DateTimeOffset Start, DateTimeOffset End)? availabilityRestriction)
        {
            var clinicianNamesText = _GetClinicianNameText(clinicianNames);
            var availabilityRestrictionText = _GetAvailabilityRestrictionText(availabilityRestriction);
            // isTelephone picks both this description and, below, the phone or team icon.
            var appointmentTypeDescription = isTelephone ? "(telephone)" : "(face-to-face)";

            return new AttachmentViewModel(
                "AppointmentId",
                $"Slot type: {selectedSlotType}",
                _ => fnRemoveLink(),
                true,
                string.Empty,
                _messagePatientContext,
                LinkType.Appointment)
            {
                AttachmentNameFontWeight = System.Windows.FontWeights.Bold,
                PreviewAttachmentCommand = null,
                IsPreviewEnabled = false,
                HeaderText = $"TO BOOK, PLEASE FOLLOW THIS LINK WITHIN {expiryText}",
                ComposeAttachmentIcon = SvgIconsHelper.GetIcon("Line.Calendar", BrushesHelper.GreyScale.Night),
                AttachmentIcon = SvgIconsHelper.GetIcon(isTelephone ? "Line.Phone" : "Line.Team", BrushesHelper.GreyScale.Night),
                LinkText = _defaultLinkText,
                IsRemoveButtonEnabled = true,
                SelectedSlotType = selectedSlotType,
                AppointmentTypeDescription = appointmentTypeDescription,
                TargetOdsName = targetOdsName,
                TextColour = BrushesHelper.GreyScale.Night,
                BackgroundColour = BrushesHelper.GreyScale.White,
                BorderColour = BrushesHelper.GreyScale.Silver,
                IsSpecificClinicianEnabled = isSpecificClinicianEnabled,
                ClinicianNames = clinicianNamesText,
                AvailabilityRestriction = availabilityRestrictionText,
                SelfBookMessage = _CreateSelfBookMessage(
                    appointmentTypeDescription,
                    isSpecificClinicianEnabled,
                    targetOdsName,
                    clinicianNamesText,
                    availabilityRestrictionText),
            };
        }

        /// <summary>
        /// Returns "any clinician" when the value is null, when there are no groups, or when every
        /// name is null or empty. All is true for an empty sequence, so empty groups count as
        /// having no names. Three or more groups collapse to one name, so [[A],[B],[C]] gives "A or
        /// others to select from". Fewer groups join names with "and" inside a group and groups
        /// with "or", so [[A,B],[C]] gives "A and B or C".
        /// </summary>
        private static string _GetClinicianNameText(ImmutableArray<ImmutableArray<string>>? clinicianNames)
        {
            if (!clinicianNames.HasValue || clinicianNames.Value.All(innerArray => innerArray.All(string.IsNullOrEmpty)))
            {
                return "any clinician";
            }

            // Reads the first non-empty name across the groups; one exists because the check above
            // passed.
            if (clinicianNames.Value.Length >= 3)
            {
                return clinicianNames.Value.SelectMany(innerArray => innerArray).First(name => !string.IsNullOrEmpty(name)) + " or others to select from";
            }

            // Never returns null, so _CreateSelfBookMessage always takes its clinician branch for
            // booking links.
            return string.Join(" or ", clinicianNames.Value.Select(innerArray => string.Join(" and ", innerArray)));
        }

        /// <summary>
        /// Null, or the full MinValue..MaxValue range, means no restriction and returns null; the
        /// self-book message then leaves out the restriction clause. Otherwise the span is rounded
        /// up to whole days and stated in weeks when it is a positive multiple of 7, and in days
        /// when it is not.
        /// </summary>
        private static string _GetAvailabilityRestrictionText((DateTimeOffset Start, DateTimeOffset End)? availabilityRestriction)
        {
            if (!availabilityRestriction.HasValue)
            {
                return null;
            }

            var (start, end) = availabilityRestriction.Value;

            if (start == DateTimeOffset.MinValue && end == DateTimeOffset.MaxValue)
            {
                return null;
            }

            // Example: 13.2 days rounds up to 14, so weeks is 2 with remainder 0, giving "within 2
            // weeks of message send". A 10-day span gives weeks of about 1.43 with remainder 3,
            // giving "within 10 days of message send". A zero-length span gives "within 0 days".
            var days = Math.Ceiling((end - start).TotalDays);
            var weeks = days / 7;
            var daysRemainder = days % 7;
            if (weeks > 0 && daysRemainder == 0)
            {
                // weeks is a double, but here days is a whole multiple of 7, so weeks is whole and
                // prints without a fraction.
                return weeks == 1 ? "within 1 week of message send" : $"within {weeks} weeks of message send";
            }

            return days == 1 ? "within 1 day of message send" : $"within {days} days of message send";
        }

        /// <summary>
        /// Starts from the type description and returns early. A non-empty target ODS name takes
        /// priority over every other clause, and the specific-clinician flag comes next. Otherwise
        /// clinician and availability text are appended. Example: "(face-to-face)" with "any
        /// clinician" and no restriction gives "(face-to-face), with any clinician.". With "within
        /// 2 weeks of message send" it gives "(face-to-face). Any clinician, within 2 weeks of
        /// message send.".
        /// </summary>
        private static string _CreateSelfBookMessage(
            string appointmentTypeDescription,
            bool isSpecificClinicianEnabled,
            string targetOdsName,
            string clinicianNamesText,
            string availabilityRestrictionText)
        {
            var returnText = appointmentTypeDescription;

            if (!string.IsNullOrEmpty(targetOdsName))
            {
                // The ODS name ends the sentence here, so clinician and availability text are
                // dropped even when they are present.
                return returnText + $", with {targetOdsName}.";
            }

            if (isSpecificClinicianEnabled)
            {
                // _specificClinicianEnabledText already ends with a full stop, so the trailing "."
                // below must not be added.
                return returnText + _specificClinicianEnabledText;
            }

            if (clinicianNamesText != null)
            {
                // With a restriction, the clinician text starts a new capitalised sentence so the
                // restriction can follow after a comma. Without one, the clinician text is joined
                // on as ", with ...".
                returnText += availabilityRestrictionText != null
                    ? ". " + _Capitalise(clinicianNamesText)
                    : $", with {clinicianNamesText}";
            }

            if (availabilityRestrictionText != null)
            {
                returnText += ", " + availabilityRestrictionText;
            }

            return returnText + ".";

            // Uppercases only the first character. It indexes text[0], so it needs non-empty text,
            // which _GetClinicianNameText always gives.
            string _Capitalise(string text)
            {
                return char.ToUpper(text[0]) + text.Substring(1);
            }
        }

        /// <summary>
        /// Passes fnRemoveLink straight through, so the caller gets this instance back on removal.
        /// Preview opens the URL only when openUrl is given. The header is the name in upper case,
        /// and the link line shows the id.
        /// </summary>
        public static AttachmentViewModel CreateNhsChoicesAttachment(string id, string attachmentName, Action<AttachmentViewModel> fnRemoveLink, Action openUrl) => new AttachmentViewModel(id, attachmentName, fnRemoveLink, true, string.Empty, _messagePatientContext, LinkType.NhsChoices)
        {
            PreviewAttachmentCommand = openUrl != null ? new RelayCommand(openUrl) : null,
            IsPreviewEnabled = true,
            HeaderText = attachmentName.ToUpper(),
            ComposeAttachmentIcon = SvgIconsHelper.GetIcon("Line.Link", BrushesHelper.GreyScale.Night),
            AttachmentIcon = SvgIconsHelper.GetIcon("Line.Done", BrushesHelper.Green.Intensity130),
            RemoveLinkIcon = _staticRemoveIcon,
            TextColour = BrushesHelper.GreyScale.Night,
            BackgroundColour = BrushesHelper.GreyScale.White,
            BorderColour = BrushesHelper.GreyScale.Silver,
            LinkText = id,
            IsRemoveButtonEnabled = true,
        };

        /// <summary>
        /// Sets the defaults shared by every kind: header "UPLOADING FILE", no Attachment, blue
        /// in-progress colours and a disabled remove button. Object initialisers in the factories
        /// run after this body, so their values win.
        /// </summary>
        public AttachmentViewModel(
            string id,
            string attachmentName,
            Action<AttachmentViewModel> fnRemoveLink,
            bool isRemoveEnabled,
            string timeAddedDisplay,
            string context,
            LinkType linkType = LinkType.Document,
            string attachmentSize = null,
            bool isSpecificClinicianEnabled = false)
        {
            Id = id;
            Attachment = null;
            AttachmentSize = attachmentSize;
            AttachmentName = attachmentName;
            HeaderText = "UPLOADING FILE";
            TimeAddedDisplay = timeAddedDisplay;
            LinkType = linkType;
            _context = context;
            // The command calls back to the owner first and then reports removal. Attachment is
            // null for links and for documents not yet loaded, so every tracker argument is
            // null-conditional and may be null.
            RemoveLinkCommand = fnRemoveLink != null ? new RelayCommand(() =>
            {
                fnRemoveLink(this);
                _tracker.DocumentRemoved(
                    Attachment?.Type.ToString(),
                    Attachment?.FileExtension,
                    Attachment?.Size.ConvertToReadableFormat(),
                    Attachment?.Checksum,
                    _context);
            }) : null;
            // The remove button stays disabled here even when it is displayed. The loaded and
            // error states copy IsRemoveDisplayed into IsRemoveButtonEnabled, and most factories
            // enable it directly.
            IsRemoveDisplayed = isRemoveEnabled;
            IsRemoveButtonEnabled = false;
            PreviewAttachmentCommand = null;
            IsPreviewEnabled = false;
            IsSpecificClinicianEnabled = isSpecificClinicianEnabled;
            // LinkType must already be set, because IsFile reads it. Documents wait in Loading,
            // and every other kind is Successful at once.
            LoadingState = IsFile
                ? AttachmentLoadingState.Loading
                : AttachmentLoadingState.Successful;
            AttachmentIcon = null;
            RemoveLinkIcon = _staticRemoveIcon;
            RemoveLinkBackgroundColour = BrushesHelper.GreyScale.Cloud;
            TextColour = BrushesHelper.PrimaryBlue;
            BackgroundColour = BrushesHelper.Blue.Intensity10;
            BorderColour = BrushesHelper.Blue.Intensity25;
            ComposeTextColour = BrushesHelper.GreyScale.Night;
            ComposeBackgroundColour = BrushesHelper.GreyScale.White;
            ComposeBorderColour = BrushesHelper.GreyScale.Silver;
            ClinicianNames = null;
            AvailabilityRestriction = null;
            SelfBookMessage = null;
        }

        /// <summary>
        /// Called when an upload finishes. It replaces the constructor's id with the attachment's
        /// id and switches to white and grey styling with a green tick. It also enables remove when
        /// remove is displayed. The tracker gets attachment.Size unconverted, unlike the readable
        /// form sent for removal and error events.
        /// </summary>
        public void DisplayInLoadedState(ServiceLayerAttachment attachment, Func<AttachmentViewModel, Task> fnPreviewAttachment, bool isPreviewEnabled)
        {
            Id = attachment.Id;
            Attachment = attachment;
            AttachmentNameFontWeight = System.Windows.FontWeights.Normal;
            // The command wraps the callback with this instance. A null callback makes the command
            // do nothing, not throw.
            PreviewAttachmentCommand = new RelayCommand(() => fnPreviewAttachment?.Invoke(this));
            IsPreviewEnabled = isPreviewEnabled;
            RemoveLinkIcon = _staticRemoveIcon;
            RemoveLinkBackgroundColour = BrushesHelper.GreyScale.Cloud;
            TextColour = BrushesHelper.GreyScale.Night;
            BackgroundColour = BrushesHelper.GreyScale.White;
            BorderColour = BrushesHelper.GreyScale.Silver;
            LoadingState = AttachmentLoadingState.Successful;
            AttachmentIcon = SvgIconsHelper.GetIcon(
                "Line.Done",
                BrushesHelper.Green.Intensity130);
            ComposeAttachmentIcon = SvgIconsHelper.GetIcon(
                "Line.Document",
                BrushesHelper.GreyScale.Night);
            ComposeTextColour = BrushesHelper.GreyScale.Night;
            ComposeBackgroundColour = BrushesHelper.GreyScale.White;
            ComposeBorderColour = BrushesHelper.GreyScale.Silver;
            HeaderText = "TO VIEW YOUR ATTACHMENT, PLEASE FOLLOW THIS LINK";
            LinkText = _defaultLinkText;
            IsRemoveButtonEnabled = IsRemoveDisplayed;
            _tracker.DocumentAttachedSuccessfully(
                attachment.Type.ToString(),
                attachment.FileExtension,
                attachment.Size,
                attachment.Checksum,
                attachment.FileCreatedAt,
                _context);
        }

        /// <summary>
        /// The error text becomes both the name and the header, and the link line shows the fixed
        /// text "Invalid attachment".
        /// </summary>
        public void DisplayInGenericErrorState(string errorMessage)
        {
            AttachmentName = errorMessage;
            _DisplayInErrorState(errorMessage, "Invalid attachment");
        }

        /// <summary>
        /// Attachment is stored first because _DisplayInErrorState reports its details. The link
        /// line joins the file name with AttachmentSize, the size string given to the constructor.
        /// String concatenation treats a null size as empty.
        /// </summary>
        public void DisplayInTooLargeErrorState(ServiceLayerAttachment attachment, string errorMessage)
        {
            Attachment = attachment;
            AttachmentName = errorMessage;
            _DisplayInErrorState(errorMessage, Attachment.FileName + " " + AttachmentSize);
        }

        /// <summary>
        /// Turns every brush and icon red, sets LoadingState to Unsuccessful, removes the preview
        /// command, and enables remove when remove is displayed. The tracker reads AttachmentName
        /// as the failure text, so callers set AttachmentName before calling this.
        /// </summary>
        private void _DisplayInErrorState(string headerText, string linkText)
        {
            PreviewAttachmentCommand = null;
            IsPreviewEnabled = false;
            AttachmentIcon = SvgIconsHelper.GetIcon(
                "Line.Error",
                BrushesHelper.Red.Intensity130);
            RemoveLinkIcon = SvgIconsHelper.GetIcon(
                "Line.Cross",
                BrushesHelper.Red.Intensity130);
            RemoveLinkBackgroundColour = BrushesHelper.Red.Intensity25;
            TextColour = BrushesHelper.Red.Intensity130;
            BackgroundColour = BrushesHelper.Red.Intensity10;
            BorderColour = BrushesHelper.Red.Intensity25;
            LoadingState = AttachmentLoadingState.Unsuccessful;
            ComposeAttachmentIcon = SvgIconsHelper.GetIcon(
                "Fill.Exclamation",
                BrushesHelper.Red.Intensity130);
            ComposeTextColour = BrushesHelper.Red.Intensity130;
            ComposeBackgroundColour = BrushesHelper.Red.Intensity10;
            ComposeBorderColour = BrushesHelper.Red.Intensity50;
            IsRemoveButtonEnabled = IsRemoveDisplayed;
            HeaderText = headerText;
            LinkText = linkText;
            _tracker.DocumentAttachedUnsuccessfully(
                Attachment?.Type.ToString(),
                Attachment?.FileExtension,
                Attachment?.Size.ConvertToReadableFormat(),
                Attachment?.Checksum,
                AttachmentName,
                _context);
        }

        public string Id { get; private set; }

        /// <summary>
        /// IsLoading and IsInErrorState are computed from this value, so the setter raises their
        /// change notifications on each change.
        /// </summary>
        public AttachmentLoadingState LoadingState
        {
            get => _loadingState;
            private set => SetPropertyWithAction(ref _loadingState, value, _ =>
            {
                OnPropertyChanged(nameof(IsLoading));
                OnPropertyChanged(nameof(IsInErrorState));
            });
        }

        public bool IsLoading => LoadingState == AttachmentLoadingState.Loading;

        public bool IsInErrorState => LoadingState == AttachmentLoadingState.Unsuccessful;

        /// <summary>
        /// LinkType is fixed at construction, so IsFile never changes for an instance.
        /// </summary>
        public bool IsFile => LinkType == LinkType.Document;

        /// <summary>
        /// True for a document in Loading or Successful.
        /// </summary>
        public bool IsFileAndNotError => IsFile && !IsInErrorState;

        public ServiceLayerAttachment Attachment
        {
            get => _attachment;
            private set => SetProperty(ref _attachment, value);
        }

        public string AttachmentSize
        {
            get => _attachmentSize;
            private set => SetProperty(ref _attachmentSize, value);
        }

        public string AttachmentName
        {
            get => _attachmentName;
            private set => SetProperty(ref _attachmentName, value);
        }

        /// <summary>
        /// Null when no remove callback was given, as for the patient response, Florey and video
        /// links.
        /// </summary>
        public ICommand RemoveLinkCommand { get; }

        /// <summary>
        /// Null until a loaded document or an NhsChoices link with an openUrl callback sets it. The
        /// error state clears it again.
        /// </summary>
        public ICommand PreviewAttachmentCommand
        {
            get => _previewAttachmentCommand;
            private set => SetProperty(ref _previewAttachmentCommand, value);
        }

        /// <summary>
        /// Public and settable. The loaded and error states read it to decide whether remove
        /// becomes enabled.
        /// </summary>
        public bool IsRemoveDisplayed
        {
            get => _isRemoveDisplayed;
            set => SetProperty(ref _isRemoveDisplayed, value);
        }

        public string TimeAddedDisplay { get; }

        public bool IsRemoveButtonEnabled
        {
            get => _isRemoveButtonEnabled;
            set => SetProperty(ref _isRemoveButtonEnabled, value);
        }

        public bool IsPreviewEnabled
        {
            get => _isPreviewEnabled;
            set => SetProperty(ref _isPreviewEnabled, value);
        }

        public ImageSource ComposeAttachmentIcon
        {
            get => _composeAttachmentIcon;
            private set => SetProperty(ref _composeAttachmentIcon, value);
        }

        public ImageSource AttachmentIcon
        {
            get => _attachmentIcon;
            private set => SetProperty(ref _attachmentIcon, value);
        }

        public SolidColorBrush TextColour
        {
            get => _textColour;
            private set => SetProperty(ref _textColour, value);
        }

        public SolidColorBrush BackgroundColour
        {
            get => _backgroundColour;
            private set => SetProperty(ref _backgroundColour, value);
        }

        public SolidColorBrush BorderColour
        {
            get => _borderColour;
            private set => SetProperty(ref _borderColour, value);
        }

        public SolidColorBrush RemoveLinkBackgroundColour
        {
            get => _removeLinkBackgroundColour;
            private set => SetProperty(ref _removeLinkBackgroundColour, value);
        }

        public ImageSource RemoveLinkIcon
        {
            get => _removeLinkIcon;
            private set => SetProperty(ref _removeLinkIcon, value);
        }

        public bool IsSpecificClinicianEnabled
        {
            get => _isSpecificClinicianEnabled;
            // SpecificClinicianText is derived from this flag, so its change notification is
            // raised whenever the flag changes.
            private set => SetPropertyWithAction(ref _isSpecificClinicianEnabled, value, _ => OnPropertyChangedExplicit(nameof(SpecificClinicianText)));
        }

        public string HeaderText
        {
            get => _headerText;
            private set => SetProperty(ref _headerText, value);
        }

        public string LinkText
        {
            get => _linkText;
            private set => SetProperty(ref _linkText, value);
        }

        public LinkType LinkType { get; }

        public SolidColorBrush ComposeTextColour
        {
            get => _composeTextColour;
            private set => SetProperty(ref _composeTextColour, value);
        }

        public SolidColorBrush ComposeBackgroundColour
        {
            get => _composeBackgroundColour;
            private set => SetProperty(ref _composeBackgroundColour, value);
        }

        public string SelectedSlotType
        {
            get => _selectedSlotType;
            private set => SetProperty(ref _selectedSlotType, value);
        }

        public string TargetOdsName
        {
            get => _targetOdsName;
            private set => SetProperty(ref _targetOdsName, value);
        }

        public string AppointmentTypeDescription
        {
            get => _appointmentTypeDescription;
            private set => SetProperty(ref _appointmentTypeDescription, value);
        }

        /// <summary>
        /// Empty text instead of null when the flag is off, so a bound text shows nothing.
        /// </summary>
        public string SpecificClinicianText =>
            _isSpecificClinicianEnabled
            ? _specificClinicianEnabledText
            : string.Empty;

        /// <summary>
        /// A plain auto-property that raises no change notification, unlike the properties around
        /// it. The booking factory sets it to bold, and DisplayInLoadedState sets it to normal.
        /// </summary>
        public System.Windows.FontWeight AttachmentNameFontWeight { get; private set; }

        public SolidColorBrush ComposeBorderColour
        {
            get => _composeBorderColour;
            private set => SetProperty(ref _composeBorderColour, value);
        }

        /// <summary>
        /// ClinicianNames, AvailabilityRestriction and SelfBookMessage are set only by the booking
        /// factory. The constructor nulls them for every other kind.
        /// </summary>
        public string ClinicianNames
        {
            get => _clinicianNames;
            set => SetProperty(ref _clinicianNames, value);
        }

        public string AvailabilityRestriction
        {
            get => _availabilityRestriction;
            set => SetProperty(ref _availabilityRestriction, value);
        }

        public string SelfBookMessage
        {
            get => _selfBookMessage;
            set => SetProperty(ref _selfBookMessage, value);
        }

        /// <summary>
        /// Runs PreviewAttachmentCommand directly, without checking IsPreviewEnabled or CanExecute.
        /// </summary>
        public void Preview()
        {
            PreviewAttachmentCommand.Execute(null);
        }

        /// <summary>
        /// Runs RemoveLinkCommand, which calls the owner's callback and then reports the removal.
        /// </summary>
        public void Remove()
        {
            RemoveLinkCommand.Execute(null);
        }

        /// <summary>
        /// Set only by the patient response factory. Every other kind leaves it null.
        /// </summary>
        public string PatientResponseTimeLimitMessage
        {
            get => _patientResponseTimeLimitMessage;
            private set => SetProperty(ref _patientResponseTimeLimitMessage, value);
        }
    }
}
