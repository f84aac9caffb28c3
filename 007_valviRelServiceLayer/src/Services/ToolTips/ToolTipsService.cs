/*
 * Polls the API once per second for the organisation's tooltips, maps them for the detected
 * principal clinical system and keeps the latest mapped set in _latestToolTips, from which both
 * observables read. Polling is deferred in the Lazy _obsToolTips until GetObservableToolTip or
 * GetObservableAllToolTips first evaluates it. Dispose tears down that subscription only if it was
 * started. GetObservableToolTip picks one tooltip per call, rotating through the set with a
 * counter held in local persistence.
 */
using Valvirel.Library.Extensions;
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.ServiceLayer.Services.ToolTips
{
	public class ToolTipsService : IToolTipsService
    {
		private readonly ISchedulerProvider _scheduleProvider;
		private readonly ILocalPersistence _localPersistence;

		private const int _pollPeriodSeconds = 1;
		private const int _timeoutSeconds = 60;

		private readonly Lazy<IDisposable> _obsToolTips;

		/// <summary>
		/// Starts as null, so readers filtered with WhereHasValue wait until the first successful
		/// fetch has been mapped.
		/// </summary>
		private readonly LatestValueObservable<ImmutableArray<ToolTip>?> _latestToolTips =
			LatestValueObservable.Create<ImmutableArray<ToolTip>?>(null);

		public ToolTipsService(
			ISchedulerProvider scheduleProvider,
			ILocalPersistence localPersistence,
			IClinicalSystemProvider clinicalSystemProvider,
			IApiClient apiClient,
			IIdentityProvider identityProvider)
		{
			_scheduleProvider = scheduleProvider;
			_localPersistence = localPersistence;

			_obsToolTips = LazyHelper.Create(() =>
			{
				// Each tick issues a request, and Switch keeps only the newest one, so a slower
				// earlier response is dropped once a later tick's request starts. Failed responses
				// and responses without a result are discarded.
				return ObservableHelpers.GenerateAtIntervalFixed(
						_scheduleProvider.ThreadPool,
						TimeSpan.FromSeconds(_pollPeriodSeconds),
						_ => true,
						count => count < _timeoutSeconds)
					.Select(_ =>
						// No tooltips are asked for until the organisation is known.
						(identityProvider.GetOrganisation().ValviRelId is { } organisationId
							? apiClient.GetTooltipsWithResponse(organisationId).ToObservable()
							: Observable.Empty<WrappedHttpResult<ImmutableArray<Valvirel.Desktop.PublicDto.ToolTip>?>>())
							.Where(x => x.Success && x.Result.HasValue)
							.Select(x => x.Result.Value))
					.Switch()
					.Do(
						tooltips =>
						{
							// The system type is read again at each successful fetch, so titles
							// follow the currently detected system.
							var currentSystemType =
								clinicalSystemProvider.DetectPrincipalSystemType().CastEnumDirect<Entities.PrincipalSystemType>();

							var mapped = TooltipsMapper.Map(
								currentSystemType.GetDescription(),
								tooltips);

							_latestToolTips.Update(mapped);
						})
					.Subscribe();
			});
		}

		public IObservable<ToolTip> GetObservableToolTip()
		{
			_obsToolTips.Evaluate();

			var timeoutToken = ObservableHelpers.GenerateAtIntervalFixed(
					_scheduleProvider.ThreadPool,
					TimeSpan.FromSeconds(_pollPeriodSeconds),
					_ => true,
					count => count < _timeoutSeconds)
				.DistinctUntilChangedSafe();

			// An empty tooltip set ends the sequence without a value; otherwise only the first
			// non-empty set is used.
			return _latestToolTips.GetObservable()
				.WhereHasValue()
				.TakeWhile(x => !x.IsEmpty)
				.Take(1)
				.Select(tts =>
				{
					// impure - but tricky to make observable
					// otherwise would have to wait for random observable to emit before the count was incremented. Then update models.
					// so quickly changing tooltips wouldn't be treated correctly
					int count = tts.Length;
					int lastIndex =
						_localPersistence.GetCurrentToolTipCount() ?? 0;

					_localPersistence.IncrementToolTipCount();

					// The persisted count is read before it is incremented, so a missing count
					// gives index 0. For example, a stored count of 7 with 3 tooltips selects
					// tts[1]. Count is never zero here because empty sets were filtered out above.
					int newIndex = (lastIndex) % count;
					return tts[newIndex];
				})
				.CombineLatest(timeoutToken, (x, y) => (Value: x, Enabled: y))
				.TakeWhile(x => x.Enabled)
				.Select(x => x.Value);
		}

		public IObservable<ImmutableArray<ToolTip>> GetObservableAllToolTips()
		{
			_obsToolTips.Evaluate();

			return _latestToolTips.GetObservable()
				.WhereHasValue();
		}

		public IObservable<ToolTip> GetObservableTermsAndConditionsTooltip()
		{
			return Observable.Return(ToolTip.CreateTermsAndConditionsTooltip());
		}

		public void Dispose()
		{
			// Disposes the polling subscription only if it was ever created, so disposing an
			// unused service starts no polling.
			_obsToolTips.IfCreatedDo(x => x.Dispose());

			_latestToolTips.Dispose();
		}
	}
}
