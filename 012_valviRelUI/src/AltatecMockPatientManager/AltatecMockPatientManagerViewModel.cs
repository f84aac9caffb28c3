/*
 * Builds the rows of the mock patient manager. A search for all patients runs once on the thread
 * pool, and its result is combined with the stream of the current patient. Once both have a value,
 * each new value from either rebuilds the rows on the dispatcher: a Clear Patient row first, then
 * one row per patient. The current patient's row is marked selected and its button disabled.
 * Buttons run patient swaps off the UI thread, and Dispose ends the subscription.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Patient;
using valviRel.UI.Shared;

namespace valviRel.UI.AltatecMockPatientManager
{
    public class AltatecMockPatientManagerViewModel : ViewModelBase, IDisposable, IAltatecMockPatientManagerViewModel
    {
        [ExcludeFromCodeCoverage]
        public AltatecMockPatientManagerViewModel(IDesktopSchedulerProvider scheduler, IClinicalSystemService clinicalSystemService)
        {
            // FromAsync is cold, so the search starts only when CombineLatest subscribes, and it
            // yields a single result.
            IObservable<WrappedResult<ImmutableArray<PatientInfo>>> patients = 
                Observable
                    .FromAsync(() => Task.Run( () => clinicalSystemService.SearchPatients(new SearchParamsQuery("all"))), scheduler.ThreadPool);

            _dispose = 
                Observable
                    .CombineLatest(
                        patients,
                        clinicalSystemService.GetObservableCurrentPatient(),
                        (results, currentPatient) => (results: results, currentPatient: currentPatient)
                    )
                    .ObserveOn(scheduler.Dispatcher)
                    .Subscribe((pair =>
                    {
                        // Takes the Cdb of the first Altatec id across all returned patients; if
                        // there is none it stays null and the clear action falls back to -1.
                        var clearCdb = pair.results.Result.SelectMany(x => x.PatientIdentity.GetAllAltatecIds()).Select(x => x.Cdb).FirstOrDefaultStruct();
                        // With no current patient the Clear row shows as selected and its button
                        // is disabled.
                        bool clearButtonEnabled = pair.currentPatient != null;
                        var clearVm = new MockPatientViewModel(
                            displayName: "Clear Patient",
                            age: null,
                            gender: null,
                            isSelected: !clearButtonEnabled,
                            select: _CreateButton("Clear Current", clearButtonEnabled, () =>
                            {
                                // Clearing swaps in an identity with systemId -1 instead of
                                // passing null.
                                clinicalSystemService.SwapPatientInSystemProvider(new PatientIdentity(new AltatecId(cdb: clearCdb ?? -1, systemId: -1)));
                            })
                        );
                        
                        var patientVms = pair.results.Result.ToImmutableArray(x =>
                        {
                            // A null current patient passes a null identity, so no row is marked
                            // current.
                            var isCurrent = x.PatientIdentity.IdentifiesSamePatient(pair.currentPatient?.PatientIdentity);
                                
                            return new MockPatientViewModel(
                                displayName: x.FullName, 
                                age: x.AgeDisplay, 
                                gender: x.Gender, 
                                isSelected: isCurrent,
                                select: _CreateButton("Select", !isCurrent, () => clinicalSystemService.SwapPatientInSystemProvider(x.PatientIdentity))
                            );
                        });
                        // Loading ends on the first combined emission and never becomes true
                        // again.
                        IsLoading = false;
                        Patients = ImmutableArray.Create(clearVm).AddRange(patientVms);
                    }));
        }

        private readonly IDisposable _dispose;

        /// <summary>
        /// Task.Run keeps the swap off the dispatcher; visible is passed for two of the factory's
        /// arguments.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static ButtonSpinnerViewModel _CreateButton(string text, bool visible, Action act ) => 
            ButtonFactory.CreateSpinnerWithDisabledWhilePerform(() => Task.Run(act), visible , text,"", visible,  "");

        /// <summary>
        /// Starts true so the view shows loading until the first search result arrives.
        /// </summary>
        private bool _isLoading = true;
        public bool IsLoading
        {
            get => _isLoading;
            private set => SetProperty(ref _isLoading, value);
        }
        
        private ImmutableArray<MockPatientViewModel> _patients = ImmutableArray<MockPatientViewModel>.Empty;
        public ImmutableArray<MockPatientViewModel> Patients
        {
            get => _patients;
            private set => SetProperty(ref _patients, value);
        }

        public void Dispose()
        {
            _dispose.Dispose();
        }
    }
}
