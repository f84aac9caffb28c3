/*
 * Drives a patient matching screen through three caller-supplied delegates: one searches for a
 * patient, one changes the selection, and one confirms the current candidate. Search and change
 * both feed _SetMatchCandidate, which keeps the candidate and rebuilds PatientDetails for display;
 * confirm passes that candidate back out. Each command is disabled while its own operation runs,
 * through a private flag whose setter raises CanExecuteChanged.
 */
using System;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.Shared.PatientMatching
{
    public class PatientMatchingViewModel : ViewModelBase
    {
        private readonly Func<Task<PatientThreadPatient>> _searchForPatient;
        private readonly Func<Task<PatientThreadPatient>> _changeSelectedPatient;
        private readonly Func<PatientThreadPatient, Task> _confirmPatient;

        /// <summary>
        /// Last non-null patient returned by search or change; null until one of them returns a
        /// patient.
        /// </summary>
        private PatientThreadPatient _matchCandidate;

        private readonly string _analyticsOrigin;
        private PatientDetailsViewModel _patientDetails;

        private bool _isSearchingForPatient;
        private bool _isChangingPatient;
        private bool _matchInProgress;

        public PatientMatchingViewModel(Func<Task<PatientThreadPatient>> searchForPatient, Func<Task<PatientThreadPatient>> changeSelectedPatient, Func<PatientThreadPatient, Task> confirmPatient,
            string analyticsOrigin)
        {
            _searchForPatient = searchForPatient;
            _changeSelectedPatient = changeSelectedPatient;
            _confirmPatient = confirmPatient;
            _analyticsOrigin = analyticsOrigin;

            // Each flag gates only its own command, so for example Confirm stays enabled while a
            // search is still awaiting.
            SearchForPatientCommand = new AsyncRelayCommand(async () => await _SearchForPatient(),
                () => !IsSearchingForPatient);

            ChangePatientCommand = new AsyncRelayCommand(async () => await _ChangeSelectedPatient(),
                () => !IsChangingPatient);

            ConfirmPatientCommand = new AsyncRelayCommand(_ConfirmPatient,
                () => !MatchInProgress);
        }

        public AsyncRelayCommand SearchForPatientCommand { get; }

        public AsyncRelayCommand ChangePatientCommand { get; }

        public AsyncRelayCommand ConfirmPatientCommand { get; }

        public PatientDetailsViewModel PatientDetails
        {
            get => _patientDetails;
            private set => SetProperty(ref _patientDetails, value);
        }

        /// <summary>
        /// These private flags skip SetProperty and only refresh the matching command's CanExecute;
        /// being private, no view binds to them.
        /// </summary>
        private bool IsSearchingForPatient
        {
            get => _isSearchingForPatient;
            set
            {
                _isSearchingForPatient = value;
                SearchForPatientCommand.RaiseCanExecuteChanged();
            }
        }

        private bool IsChangingPatient
        {
            get => _isChangingPatient;
            set
            {
                _isChangingPatient = value;
                ChangePatientCommand.RaiseCanExecuteChanged();
            }
        }

        private bool MatchInProgress
        {
            get => _matchInProgress;
            set
            {
                _matchInProgress = value;
                ConfirmPatientCommand.RaiseCanExecuteChanged();
            }
        }

        private void _SetMatchCandidate(PatientThreadPatient candidatePatient)
        {
            // A null result keeps the previous candidate: search returns A, then change returns
            // null, and A stays selected; PatientDetails is still rebuilt, and is null only if no
            // patient has ever been returned.
            _matchCandidate = candidatePatient ?? _matchCandidate;
            PatientDetails = _matchCandidate == null ? null : new PatientDetailsViewModel(_matchCandidate.PatientInfo, true, false);
        }

        private async Task _SearchForPatient()
        {
            IsSearchingForPatient = true;

            _SetMatchCandidate(await _searchForPatient());

            IsSearchingForPatient = false;
        }

        private async Task _ChangeSelectedPatient()
        {
            IsChangingPatient = true;

            _SetMatchCandidate(await _changeSelectedPatient());

            IsChangingPatient = false;
        }

        private async Task _ConfirmPatient()
        {
            MatchInProgress = true;

            // Passes whatever candidate is current, which is null if neither search nor change has
            // yet returned a patient.
            await _confirmPatient(_matchCandidate);

            MatchInProgress = false;
        }
    }
}
