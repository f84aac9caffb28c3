/*
 * Declares the attach button and its drop-down: menu items, text and tooltip, spinner, size and
 * link-style flags, an SMS limits label with remaining text, a patient record preview flag, and a
 * nested button for attaching a patient record summary. IAttachFileControlViewModel exposes it as
 * Buttons, and ISendBarViewModel as AttachButton.
 */
using PropertyChanged;
using valviRel.UI.FlexButtons;
using valviRel.UI.Shared;
using Microsoft.Web.WebView2.Wpf;
using System.Windows;
using System.Collections.Immutable;
using System.Security;
using System.Reactive.Linq;
using System.Reactive;
using Microsoft.Toolkit.Uwp.Notifications;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.ReceptionStreamManagement;
using valviRel.Desktop.Shared.Async;
using System.Windows.Threading;
using valviRel.Shared;

namespace valviRel.UI.Shared.Attachments
{
    public interface IAttachFileControlButtonsViewModel
    {        
        bool IsSpinnerVisible { get; }
        bool IsAttachmentButtonVisible { get; }
        ImmutableArray<DropDownMenuItem> MenuItems { get; }
        string ButtonText { get; }
        bool IsAddEnabled { get; }
        bool IsLargeButton { get; }
        bool IsLinkButton { get; }
        bool IsButtonTooltipEnabled { get; }
        string ButtonTooltipText { get; }
        bool HasUsedPatientRecordPreview { get; }
        System.Windows.Media.ImageSource DocumentIcon { get; }
        IRichLabelViewModel SmsLimitsLabel { get; }
        string RemainingText { get; }        
        /// <summary>
        /// OnAttachButtonClick is the only method; every property is read-only.
        /// </summary>
        void OnAttachButtonClick();
        AttachPatientRecordSummaryButtonViewModel AttachPatientRecordSummaryButton { get; }
    }    
}
