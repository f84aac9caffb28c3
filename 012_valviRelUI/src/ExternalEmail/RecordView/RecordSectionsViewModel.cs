/*
 * Dialog view model where the user picks which patient record sections to attach. It builds a
 * "Select All" row followed by one row per section from PatientRecordSectionHelper, and each row
 * calls _OnCheckboxClick. That method keeps "Select All" and the section rows in step and turns
 * Confirm off when nothing is checked. On Confirm, the checked rows are mapped to
 * PatientRecordSection values and passed to the caller's attach callback; an analytics event is
 * then recorded and onActionComplete closes the dialog. Cancel records its own event and closes.
 */
using valviRel.ServiceLayer.Entities;
using PrincipalSystemType = valviRel.ServiceLayer.Entities.PrincipalSystemType;
using valviRel.Shared.DTO;
using valviRel.UI.Shared.Dialogs;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Services;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;

namespace valviRel.UI.ExternalEmail.RecordView;

public class RecordSectionsViewModel : BaseDialogViewModel
{
    private readonly Action _onActionComplete;
    private readonly Func<ImmutableArray<PatientRecordSection>, Task> _onClickAttach;
    private static readonly AnalyticsRecordViewTracker _tracker = DesktopAnalytics.Tracker.RecordView();
    private bool _isConfirmEnabled;
    
    public RecordSectionsViewModel(
        PrincipalSystemType clinicalSystemType,
        bool includeLatestConsultations,
        Action onActionComplete,
        Func<ImmutableArray<PatientRecordSection>, Task> onClickAttach)
    {
        _onActionComplete = onActionComplete;
        _onClickAttach = onClickAttach;
        _isConfirmEnabled = true;

        var sectionsToDisplayNames = PatientRecordSectionHelper.GetPatientRecordSectionList(clinicalSystemType, includeLatestConsultations);

        SectionsToDisplay = new[]
        {
            new RecordSectionViewModel("Select All", sectionsToDisplayNames.All(x => x.isEnabled), true, _OnCheckboxClick)
        }
        .Concat(sectionsToDisplayNames.Select(x => new RecordSectionViewModel(x.sectionName, x.isEnabled, false, _OnCheckboxClick)))
        .ToImmutableArray();

        CancelCommand = new RelayCommand(_OnCancel);
        ConfirmCommand = new AsyncRelayCommand(_OnConfirm);
    }
        
    public ImmutableArray<RecordSectionViewModel> SectionsToDisplay { get; }
    public RelayCommand CancelCommand { get; }
    public AsyncRelayCommand ConfirmCommand { get; }
    
    public bool IsConfirmEnabled
    {
        get => _isConfirmEnabled;
        set => SetProperty(ref _isConfirmEnabled, value);
    }
    
    private void _OnCheckboxClick(bool isChecked, bool isSelectAll)
    {
        // When "Select All" is clicked, every row, including "Select All" itself, takes its new
        // state.
        if (isSelectAll)
        {
            _OnSelectAll(isChecked);
        }
        else
        {
            // When a section is clicked, "Select All" is worked out again as whether every section
            // row is checked. Single needs exactly one "Select All" row, which the constructor
            // guarantees.
            SectionsToDisplay.Single(x => x.IsSelectAll).IsChecked = SectionsToDisplay.Where(x => !x.IsSelectAll).All(x => x.IsChecked);
        }
        
        // Confirm stays enabled while any row is checked. "Select All" can only be checked when
        // every section is too, so counting it changes nothing.
        IsConfirmEnabled = SectionsToDisplay.Any(x => x.IsChecked);
    }

    private void _OnSelectAll(bool isChecked)
    {
        SectionsToDisplay.ForEach(x => x.IsChecked = isChecked);
    }

    private async Task _OnConfirm()
    {
        // PatientRecordSectionHelper drops the "Select All" row because its text has no enum pair.
        var sectionsToIncludeInPdf = PatientRecordSectionHelper.GetPatientRecordSectionToInclude(SectionsToDisplay);
        
        // The attach callback is awaited first; tracking and closing happen only after it has
        // finished.
        await _onClickAttach(sectionsToIncludeInPdf);
        
        _tracker.TrackPatientRecordSectionsConfirm(sectionsToIncludeInPdf.Select(x => x.ToString()).ToImmutableArray());
        _onActionComplete();
    }
    
    private void _OnCancel()
    {
        _tracker.TrackPatientRecordSectionsCancelled();
        _onActionComplete();
    }
}
