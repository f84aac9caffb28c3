/*
 * View model for the Record View opt-in dialog, built on EnableRecordViewViewModelBase with the
 * attach patient record prompt as its enable source. The cancel path records an analytics event
 * before it closes the dialog. The enable path lets the base class make the service call and then
 * closes the dialog. The caller supplies onActionComplete, which is the only way either path ends
 * the dialog.
 */
using System;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;

namespace valviRel.UI.ExternalEmail.RecordView;

/// <summary>
/// Opt-in dialog, opened from the attach patient record prompt, that enables Record View. Both cancel and enable finish
/// through onActionComplete.
/// </summary>
public class GpOptInViewModel : EnableRecordViewViewModelBase
{
    private readonly Action _onActionComplete;
    /// <summary>
    /// Static, so every instance of this dialog shares one tracker.
    /// </summary>
    private static readonly AnalyticsRecordViewTracker _tracker = DesktopAnalytics.Tracker.RecordView();

    public GpOptInViewModel(IRecordViewService recordViewService, Action onActionComplete)
        : base(recordViewService, RecordViewEnableSource.AttachPatientRecordPrompt)
    {
        _onActionComplete = onActionComplete;
        CancelCommand = new RelayCommand(_OnCancel);
    }
    
    public RelayCommand CancelCommand { get; }

    /// <summary>
    /// Each read builds a new Uri; the view binds to these help links.
    /// </summary>
    public static Uri RvDataProcessingLink => new Uri("https://www.vendor.example/record-view/feature-detailed");
    public static Uri RecordViewFaqs => new Uri("https://help.vendor.example/en/articles/record-view-faqs");
    
    private void _OnCancel()
    {
        _tracker.TrackAttachPatientRecordOptInCancelled();
        _onActionComplete();
    }
    
    protected override async Task<Result> _EnableRecordView()
    {
        var result = await base._EnableRecordView();
        // Called whatever the result, so the dialog closes on failure as well as success;
        // HasEnabled and the base log show the outcome.
        _onActionComplete();
        return result;
    }
}
