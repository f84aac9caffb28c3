/*
 * The result of choosing the current patient for a thread: either a patient, or a reason none was
 * selected together with an action to resolve it. The private constructor limits instances to
 * Create, Fail and the shared FailEmpty value.
 */
using System;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;

#pragma warning disable 809

namespace valviRel.ServiceLayer.Entities
{
    public class PatientThreadCurrentSelection
    {
        public static PatientThreadCurrentSelection Create(PatientThreadPatient patient)
        {
            return new PatientThreadCurrentSelection(
                patient,
                null,
                null
            );
        }

        /// <summary>
        /// Leaves Patient null; the reason and action are stored as given, null included.
        /// </summary>
        public static PatientThreadCurrentSelection Fail(NoneSelectedReason reason, Action resolveAction)
        {
            return new PatientThreadCurrentSelection(
                null,
                reason,
                resolveAction
            );
        }

        /// <summary>
        /// Has neither a patient nor a reason, only the Actions.Empty resolve action; the same
        /// instance is shared by every caller.
        /// </summary>
        public static PatientThreadCurrentSelection FailEmpty { get; } = new PatientThreadCurrentSelection(
            null,
            null,
            Actions.Empty
        );

        private PatientThreadCurrentSelection(
            PatientThreadPatient patient,
            NoneSelectedReason? noneSelectedReason,
            Action resolveAction)
        {
            Patient = patient;
            NoneSelectedReason = noneSelectedReason;
            ResolveAction = resolveAction;
        }

        public PatientThreadPatient Patient { get; }
        public NoneSelectedReason? NoneSelectedReason { get; }
        public Action ResolveAction { get; }
    }
}
