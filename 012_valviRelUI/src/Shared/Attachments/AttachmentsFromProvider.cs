/*
 * Loads a patient's attachments from a provider in the background and exposes the latest result as
 * an observable. Each tick of a subject first checks whether provider attachments are enabled and,
 * if they are, fetches them. The result is pushed into a latest-value holder. Ticks come from
 * GetObservable calls, plus one at construction when preloading is on. With no patient, nothing is
 * ever fetched.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Patient;

namespace valviRel.UI.Shared.Attachments
{
    public class AttachmentsFromProvider : IDisposable
    {
        private readonly IAttachmentService _attachmentService;
        private readonly IDisposable _dispose;

        /// <summary>
        /// Two non-null results are treated as equal when they serialize to the same JSON, and null
        /// equals only null, so a refetch with identical content counts as unchanged.
        /// </summary>
        private readonly LatestValueObservable<AttachmentResult> _latestValue =
            LatestValueObservable.Create<AttachmentResult>(default, (a, b) =>
                a != null && b != null
                    ? JSONHelpers.SerializeAreSame(a, b)
                    : a == null && b == null);

        private readonly DisposeSafeSubject<Unit> _ticker = DisposeSafe.CreateSubject<Unit>();

        public AttachmentsFromProvider(IAttachmentService attachmentService,
            ISchedulerProvider schedulerProvider,
            PatientIdentity patient)
        {
            _attachmentService = attachmentService;
            IDisposable subscription;
            if (patient != null)
            {
                var shouldPreLoadAttachments = attachmentService.ShouldPreLoadAttachments();
                var ticker = DisposeSafe.SafeObservable(_ticker);
                // StartWith gives an immediate first fetch when preloading is requested; otherwise
                // the first fetch waits for the first GetObservable call.
                subscription = (shouldPreLoadAttachments ? ticker.StartWith(Unit.Instance) : ticker)
                    .SelectAsync(async _ =>
                    {
                        var providerAttachments = await attachmentService.CanGetAttachmentsFromProvider(patient);
                        if (!providerAttachments.IsEnabled)
                        {
                            // Disabled providers yield the check outcome with null attachments and
                            // skip the fetch.
                            return new AttachmentResult(providerAttachments, null);
                        }

                        var getAttachments = await attachmentService.GetAttachmentsFromProvider(patient);
                        return new AttachmentResult(providerAttachments, getAttachments.ToNullable().Result);
                    }, schedulerProvider.ThreadPool)
                    .Subscribe(x => _latestValue.Update(x));
            }
            else
            {
                subscription = Disposable.Empty;
            }

            // Combined so that one Dispose releases the subscription, the holder and the subject
            // together.
            _dispose = subscription.Combine(_latestValue, _ticker);
        }

        /// <summary>
        ///     Returns latest value when <see cref="AttachmentsFromProvider" /> is first created.
        ///     Subscribe to this if you need to access the latest attachments when its provided by
        ///     <see cref="IAttachmentService.PreLoadAttachments" />
        /// </summary>
        public IObservable<AttachmentResult> GetObservable()
        {
            // Every call triggers a fresh fetch. WhereNotNull hides the holder's default null
            // until a result arrives.
            _ticker.SafeOnNext(Unit.Instance);
            _attachmentService.RegisterUserViewedAttachments();
            return _latestValue.GetObservable().WhereNotNull();
        }

        public void Dispose()
        {
            _dispose.Dispose();
        }
    }
}
