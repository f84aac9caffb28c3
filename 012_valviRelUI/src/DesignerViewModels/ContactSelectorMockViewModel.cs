/*
 * Feeds ContactSelectorViewModel fixed inputs so it can render at design time. The base
 * constructor receives DesignTimeScheduler.Instance, so scheduled work runs at once on the calling
 * thread, and a one-shot observable of the state built by _GenState. The delegate arguments are
 * empty actions or a lambda with a constant result, and one argument is null.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.Pharmacy;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;

namespace valviRel.UI.DesignerViewModels
{
    public class ContactSelectorMockViewModel : ContactSelectorViewModel
    {
        /// <summary>
        /// Observable.Return emits the single state and then completes. The two-argument lambda
        /// ignores both inputs and always returns (false, null). Rx's Observable.Empty(false) emits
        /// no value and completes; the false only fixes the element type.
        /// </summary>
        public ContactSelectorMockViewModel() : base(DesignTimeScheduler.Instance,
                                                     Observable.Return(_GenState()),
                                                     PrincipalSystemType.Win10,
                                                     Actions.Empty<String, String>,
                                                     Actions.Empty<PatientAdviceMessageDelivery>,
                                                     (aw, d) => (false, null),
                                                     null,
                                                     Actions.Empty<UseCase?, PatientTriageRequestDetailsWrapper>,
                                                     Observable.Empty<Boolean>(false),
                                                     appOrigin: AnalyticPropertyValue.AppOrigin.MessagingHubDetailsPanel)
        { }

        /// <summary>
        /// Builds one MessagePatientState with delivery Unset and SMS-only consent whose load
        /// status is NoConsent, with no consent entries. It also passes four nulls,
        /// ActiveWorkflow.None, then false and true.
        /// </summary>
        private static MessagePatientState _GenState()
        {
            // The phone and email locals are each passed twice, so the second pair of contact
            // values always matches the first.
            var phoneNumber = "07700900123";
            var emailAddress = "email@mail.example";
            return new MessagePatientState("Name",
                                           phoneNumber,
                                           emailAddress,
                                           PatientAdviceMessageDelivery.Unset,
                                           CommunicationConsent.FromSmsOnly(CommunicationConsent.ConsentLoadedStatus.NoConsent, ImmutableArray<ConsentInfo>.Empty),
                                           null,
                                           null,
                                           null,
                                           null,
                                           ActiveWorkflow.None,
                                           phoneNumber,
                                           emailAddress,
                                           false,
                                           true);
        }
    }
}
