/*
 * Adds two Rx filters over a clinical system provider's streams. One reduces the initialisation
 * stream to a Unit signal that fires only at CompletedSuccess. The other drops provider state
 * changes that match the one before.
 */
using System;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    public static class ClinicalSystemProviderExtensions
    {
        /// <summary>
        /// Returns initialise Success on subscription or only on change of initialise to success
        /// </summary>
        public static IObservable<Unit> ObserveExistingInitialiseSuccess(
            this IClinicalSystemProvider clinicalSystemProvider,
            bool withInitialValue = true) => 
            clinicalSystemProvider
                .ObserveExistingInitialise(withInitialValue)
                .Where(x => x == InitialisationStage.CompletedSuccess)
                .Select(Unit.Create);

        /// <summary>
        /// Pairs each state with its predecessor through ScanPairChanges and emits the newer state
        /// of each pair the predicate marks as changed.
        /// </summary>
        public static IObservable<ProviderStateChange> GetObservableStateChangesFilterSame(
            this IClinicalSystemProvider clinicalSystemProvider)
        {
            // Two non-null states are compared with HasChanged. If either side is null, reference
            // inequality decides, so a null followed by a value counts as a change and two nulls
            // do not.
            bool ScanPairStateHasChanged(ScanPair<ProviderStateChange> pair)
            {
                var previousValue = pair.Previous;
                var nextValue = pair.Next;
                return previousValue != null && nextValue != null
                    ? previousValue.HasChanged(pair.Next)
                    : previousValue != nextValue;
            }

            var shared = clinicalSystemProvider.GetObservableStateChanges();

            return shared
                .ScanPairChanges(ScanPairStateHasChanged)
                .Select(x => x.Next);
        }
    }
}
