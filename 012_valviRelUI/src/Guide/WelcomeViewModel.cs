/*
 * Runs the first-run guide. WelcomeViewDisplaySettings picks one of four flows. WelcomeViewModel
 * then builds an ordered list of stage view models for the detected principal system type, always
 * ending with a troubleshooting stage, and shows one stage at a time through CurrentViewModel.
 * Stages move back and forth by shifting a shared index, and a missing stage ends the guide
 * through the finish callback. For the Altatec, SystmOne and Vision types, the full flow starts an
 * automatic registration on the thread pool and handles the result on the dispatcher. Failure
 * advances a stage, while success leads to the disclaimer or straight to finish.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI.Guide.Altatec;
using valviRel.UI.Guide.SystmOne;
using valviRel.UI.Guide.Unknown;
using valviRel.UI.Guide.Vision;
using JetBrains.Annotations;
using Serilog;
using ActivationAutoRegisterViewModel = valviRel.UI.Guide.SystmOne.ActivationAutoRegisterViewModel;
using ActivationViewModel = valviRel.UI.Guide.SystmOne.ActivationViewModel;

namespace valviRel.UI.Guide
{
	/// <summary>
	/// The constructor is private, so instances come only from the two static properties and
	/// FromSettings. Each property access returns a new object.
	/// </summary>
	public class WelcomeViewDisplaySettings
	{
		/// <summary>
		/// The help and troubleshooting flows never show the disclaimer window after registration.
		/// </summary>
		[NotNull]
		public static WelcomeViewDisplaySettings EMASHelp => new WelcomeViewDisplaySettings(RegistrationFlow.EMASHelp, false);

		[NotNull]
		public static WelcomeViewDisplaySettings Troubleshooting => new WelcomeViewDisplaySettings(RegistrationFlow.Troubleshooting, false);

		/// <summary>
		/// True gives the Full flow and false gives DisclaimerOnly. showDisclaimer is read only
		/// after a successful registration and for the label of the final register button.
		/// </summary>
		[NotNull]
		public static WelcomeViewDisplaySettings FromSettings(bool showRegistration, bool showDisclaimer)
			=> new WelcomeViewDisplaySettings(showRegistration ? RegistrationFlow.Full : RegistrationFlow.DisclaimerOnly, showDisclaimer);

		private WelcomeViewDisplaySettings(RegistrationFlow registration, bool showDisclaimerWindow)
		{
			Registration = registration;
			ShowDisclaimerWindow = showDisclaimerWindow;
		}

		public enum RegistrationFlow { DisclaimerOnly, Full, EMASHelp, Troubleshooting }

		public RegistrationFlow Registration { get; }

        /// <summary>
        /// The registration flow will always be shown when RegistrationFlow = Full.
        /// When this is true, the disclaimer screen will also be shown, after registration successful.
        /// </summary>
		public bool ShowDisclaimerWindow { get; }
	}

	public partial class WelcomeViewModel : ViewModelBase, IDisposable
	{
		[NotNull] private readonly IDesktopSchedulerProvider _schedulerProvider;
		[NotNull] private readonly ISettingsService _settingsService;
		[NotNull] private readonly IClinicalSystemService _clinicalSystemService;
		[NotNull] private readonly IUriOpenerService _uriOpenerService;
		[NotNull] private readonly Action _finish;
		[NotNull] private readonly Action<bool> _setWindowToFront;
		[NotNull] private readonly WelcomeViewDisplaySettings _displaySettings;
		/// <summary>
		/// Computed once, on first read, which already happens inside the constructor through
		/// _Initialise. It forces the lazy suggested organisation CDB at that moment.
		/// </summary>
		[NotNull] private readonly Lazy<(PrincipalSystemType SystemType, ImmutableArray<LocationType> locations, ImmutableArray<VisionRegion> regions, LocationType currentLocation, VisionRegion currentRegion, int? lazySuggestedOrgCdb)> _lazyInitialState;
		private ViewModelBase _currentViewModel;
		/// <summary>
		/// Holds the result of _Initialise. It is null for the disclaimer-only flow or when the
		/// initial stage is not found, hence the null check in Dispose.
		/// </summary>
		[NotNull] private readonly IDisposable _disposable;

		public WelcomeViewModel([NotNull] IDesktopSchedulerProvider schedulerProvider, [NotNull] ISettingsService settingsService, [NotNull] IClinicalSystemService clinicalSystemService,
			[NotNull] IUriOpenerService uriOpenerService, [NotNull] Lazy<int?> lazySuggestedOrgCdb, [NotNull] Action finish, [NotNull] Action<bool> setWindowToFront,
			[NotNull] WelcomeViewDisplaySettings displaySettings)
		{
			_schedulerProvider = schedulerProvider;
			_settingsService = settingsService;
			_clinicalSystemService = clinicalSystemService;
			_uriOpenerService = uriOpenerService;
			_finish = finish;
			_setWindowToFront = setWindowToFront;
			_displaySettings = displaySettings;
			// Must be set before _Initialise runs, because building the stages and the
			// auto-register methods both read it.
			_lazyInitialState = LazyHelper.Create(() =>
			{
				var systemType = _clinicalSystemService.DetectPrincipalSystemType();
				var locations = _settingsService.GetLocationTypes();
				var regions = _settingsService.GetVisionRegions();
				var currentLocation = _settingsService.GetAppSettings().LocationType;
				var currentRegion = _settingsService.GetAppSettings().VisionRegion;

				return (systemType, locations, regions, currentLocation, currentRegion, lazySuggestedOrgCdb.Value);
			}, true);

            _disposable = _Initialise();
		}

		public ViewModelBase CurrentViewModel
		{
			get => _currentViewModel;
			private set => SetProperty(ref _currentViewModel, value);
		}

		/// <summary>
		/// Disposes the shown stage first if it is disposable, then the background registration or
		/// troubleshooting subscription.
		/// </summary>
		public void Dispose()
		{
			_TryDisposeCurrentViewModel();
			_disposable?.Dispose();
		}

		/// <summary>
		/// Every stage change goes through here, and the outgoing stage is disposed before the new
		/// one is shown. A null stage, as _GetStage returns for an out-of-range index, logs and
		/// ends the guide instead, leaving the disposed stage in CurrentViewModel.
		/// </summary>
		private void _SetViewModel([CanBeNull] ViewModelBase viewModel)
		{
            _TryDisposeCurrentViewModel();
            
			if (viewModel != null)
			{
				CurrentViewModel = viewModel;
            }
            else
            {
				Log.Error("WelcomeViewModel - attempt to set null view model");
				_finish();
            }
		}

		/// <summary>
		/// Shown with both the tickbox and the done button. Finishing it goes to _OnNextDisclaimer.
		/// </summary>
		private void _SetDisclaimerViewModel()
			=> _SetViewModel(new DisclaimerViewModel(_uriOpenerService, _OnNextDisclaimer, true, true));

		private void _TryDisposeCurrentViewModel()
			=> (CurrentViewModel as IDisposable)?.Dispose();

		[CanBeNull] 
		private IDisposable _Initialise()
		{
			// Starts empty because the navigation callbacks must exist before the stages that
			// receive them. _GetStage reads this variable when it is called, so later calls see
			// the full list.
			var models = ImmutableArray<ViewModelBase>.Empty;
			ViewModelBase _GetStage(int index)
			{
				if (index >= models.Length || index < 0)
				{
					Log.Error("WelcomeViewModel: Attempt to index model {index} of {count}", index, models.Length);
					return null;
				}
				return models[index];
			}
			// Shared mutable index of the shown stage. Each previous or next callback shifts it
			// before fetching, so it can leave the valid range; for example, stepping back from
			// stage 0 makes it -1 and _GetStage returns null.
			var current = ItemWrapper.Create(0);

			var registrationFlow = _displaySettings.Registration;
			// Created first so that it can be passed to the per-system stages, which fill it with
			// a failed result, and then appended as the last stage.
			var troubleshooting = _CreateTroubleshootingViewModel(registrationFlow, () =>
			{
				_SetViewModel(_GetStage(--current.Item));
			});
			// For SystmOne the list becomes auto-register (0), activation (1) and troubleshooting
			// (2). For Unknown, Server and Vision it is auto-register (0) and troubleshooting (1).
			models = _GetPerSystemModels(() =>
			{
				_SetViewModel(_GetStage(--current.Item));
			}, () =>
			{
				_SetViewModel(_GetStage(++current.Item));
			}, troubleshooting).Add(troubleshooting);

			// Runs with stage 0 already shown. A failed automatic attempt moves forward one stage.
			IDisposable _InitViaFullPath()
			{
				switch (_lazyInitialState.Value.SystemType)
				{
					case PrincipalSystemType.Unknown:
					case PrincipalSystemType.Server:
						// Nothing runs in the background for these types, so an empty disposable
						// is returned and the auto-register stage stays shown.
						return _DontAutoRegisterUnknown();

					case PrincipalSystemType.Altatec:
						// For Altatec, "next" from the auto-register stage (index 0) opens the first
						// manual activation step.
						return _TryAutoRegisterAltatec(() => _SetViewModel(_GetStage(++current.Item)), _PostRegisterAltatecSuccess);

					case PrincipalSystemType.SystmOne:
						return _TryAutoRegisterSystmOne(() => _SetViewModel(_GetStage(++current.Item)), _PostRegisterSystmOneSuccess);

					// Vision has no manual stages. A failure loads the result into troubleshooting
					// and moves from index 0 to 1, which is that stage.
					case PrincipalSystemType.Vision:
						return _TryAutoRegisterVision(failedResult =>
						{
							troubleshooting.InitialiseFromRegistrationVision(failedResult);
							_SetViewModel(_GetStage(++current.Item));
						}, _PostRegisterVisionSuccess);

					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			IDisposable _InitViaTroubleshootingPath()
				=> _GetTroubleshootingOnlyDisposable(troubleshooting);

			// The disclaimer is not part of the stage list, so it is shown directly and there is
			// nothing to dispose.
			if (registrationFlow == WelcomeViewDisplaySettings.RegistrationFlow.DisclaimerOnly)
			{
				_SetDisclaimerViewModel();
				return null;
			}

			// EMASHelp opens at index 1. That is the first manual step for Altatec and SystmOne,
			// and the troubleshooting stage for the single-stage types. Nothing runs in the
			// background for it.
			var returnValue = registrationFlow switch
			{
				WelcomeViewDisplaySettings.RegistrationFlow.Full => (model: _GetStage(0), dispFn: (Func<IDisposable>)_InitViaFullPath),
				WelcomeViewDisplaySettings.RegistrationFlow.EMASHelp => (model: _GetStage(1), dispFn: (Func<IDisposable>)(()=>Disposable.Empty)),
                WelcomeViewDisplaySettings.RegistrationFlow.Troubleshooting => (model: (ViewModelBase)troubleshooting, dispFn: (Func<IDisposable>)(_InitViaTroubleshootingPath)),
				_ => throw new ArgumentOutOfRangeException("type", registrationFlow, null)
			};
			var (initialModel, startMigrationFn) = returnValue;

			// The index is looked up rather than assumed, so the troubleshooting flow also starts
			// the shared index at its real position, for example 2 for SystmOne.
			var initialIndex = initialModel is null ? -1 : models.IndexOf(initialModel);
			if (initialIndex < 0)
			{
				Log.Error("WelcomeViewModel - could not find initial model: {modelType}", initialModel?.GetType());
				return null;
			}
			
			// Set before the stage is shown and before background work starts, so callbacks from
			// that work shift from the right position.
			current.Item = initialIndex;
			_SetViewModel(initialModel);

			return startMigrationFn();
		}

		/// <summary>
		/// Returns the stages in navigation order without troubleshooting, which the caller
		/// appends.
		/// </summary>
		[NotNull]
		private ImmutableArray<ViewModelBase> _GetPerSystemModels(Action fnPrevious, Action fnNext, [NotNull] TroubleshootingViewModel troubleshooting)
		{
			var (systemType, locations, regions, currentLocation, currentRegion, lazySuggestedOrgCdb) = _lazyInitialState.Value;

			switch (systemType)
			{
				case PrincipalSystemType.Unknown:
				case PrincipalSystemType.Server:
					return new ViewModelBase[]
					{
						new Unknown.ActivationAutoRegisterViewModel(),
					}.ToImmutableArray();

				// Indices 0 to 5 are auto-register, four activation steps and the register stage.
				// A failed manual registration fills troubleshooting and then moves to index 6.
				case PrincipalSystemType.Altatec:
					return new ViewModelBase[]
					{
						new Altatec.ActivationAutoRegisterViewModel(lazySuggestedOrgCdb),
						new ActivationViewModel1(fnNext),
						new ActivationViewModel2(fnPrevious, fnNext),
						new ActivationViewModel3(fnPrevious, fnNext),
						new ActivationViewModel4(fnPrevious, fnNext),
						new ActivationRegisterViewModel(fnPrevious, (loc, cdb, result) =>
						{
							troubleshooting.InitialiseFromRegistrationAltatec(loc, cdb, result);
							fnNext();
						}, locations, _PostRegisterAltatecSuccess, _TryRegisterAltatec, currentLocation, lazySuggestedOrgCdb, _GetFinalActivationCompleteText()),
					}.ToImmutableArray();

				case PrincipalSystemType.SystmOne:
					return new ViewModelBase[]
					{
						new ActivationAutoRegisterViewModel(),
						new ActivationViewModel(_TryRegisterSystmOne, _PostRegisterSystmOneSuccess, regResult =>
						{
							troubleshooting.InitialiseFromRegistrationSystmOne(regResult);
							fnNext();
						}),
					}.ToImmutableArray();

				case PrincipalSystemType.Vision:
					return new ViewModelBase[]
					{
						new Vision.ActivationAutoRegisterViewModel(),
					}.ToImmutableArray();

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Label of the register stage's final button: Next when the disclaimer follows, Close when
		/// the guide ends there.
		/// </summary>
		private string _GetFinalActivationCompleteText()
			=> _displaySettings.ShowDisclaimerWindow ? "Next" : "Close";

		/// <summary>
		/// Without a suggested CDB the attempt fails at once with an empty error list and never
		/// calls the service. On success it passes on the same location and CDB it tried.
		/// </summary>
		[CanBeNull]
		private IDisposable _TryAutoRegisterAltatec(Action onFailed, Action<LocationType, int?> onSuccess)
		{
			var (_, _, _, currentLocation, _, currentOrgCdb) = _lazyInitialState.Value;
			return ObservableHelpers.CreateSingle(_schedulerProvider.ThreadPool, () => currentOrgCdb.HasValue
					? _TryRegisterAltatec(currentLocation, currentOrgCdb.Value)
					: RegistrationResult.Failed(ImmutableArray<RegistrationErrorType>.Empty), true)
				.ObserveOn(_schedulerProvider.Dispatcher)
				.Subscribe(registerResult =>
				{
					if (registerResult.RegisterSuccess)
						onSuccess(currentLocation, currentOrgCdb.Value);
					else
						onFailed();
				});
		}

		[NotNull]
		private IDisposable _TryAutoRegisterSystmOne(Action onFailed, Action onSuccess)
			=> _TryAutoRegister(_ => onFailed(), onSuccess, _TryRegisterSystmOne);

		[NotNull]
		private IDisposable _TryAutoRegisterVision(Action<RegistrationResult> onFailed, Action onSuccess)
			=> _TryAutoRegister(onFailed, onSuccess, _TryRegisterVision);

		[NotNull]
		private IDisposable _DontAutoRegisterUnknown()
        {
            return Disposable.Empty;
        }

		/// <summary>
		/// Used by the SystmOne and Vision attempts. It runs fnTryRegister on the thread pool,
		/// handles the result on the dispatcher, and returns the subscription, which Dispose uses
		/// to stop a pending result from arriving.
		/// </summary>
		[NotNull]
		private IDisposable _TryAutoRegister(Action<RegistrationResult> onFailed, Action onSuccess, Func<RegistrationResult> fnTryRegister)
			=> ObservableHelpers.CreateSingle(_schedulerProvider.ThreadPool, fnTryRegister, true)
				.ObserveOn(_schedulerProvider.Dispatcher)
				.Subscribe(registerResult =>
				{
					if (registerResult.RegisterSuccess)
						onSuccess();
					else
						onFailed(registerResult);
				});

		/// <summary>
		/// Writes the candidate location and CDB into settings so they are in place during the
		/// first-time registration call. The finally block restores the previous pair, even if the
		/// call throws. A success becomes permanent only through _PostRegisterAltatecSuccess.
		/// </summary>
		[NotNull]
		private RegistrationResult _TryRegisterAltatec(LocationType location, int orgCdb)
		{
			var appSettings = _settingsService.GetAppSettings();
			(LocationType locationType, int? organisationCDB) current = new (appSettings.LocationType, appSettings.OrganisationCDB);

			_UpdateAltatecSettings(location, orgCdb);
			try
			{
				return _clinicalSystemService.TryFirstTimeRegister();
			}
			finally
			{
				_UpdateAltatecSettings(current.locationType, current.organisationCDB);
			}
		}

		[NotNull]
		private RegistrationResult _TryRegisterSystmOne()
			=> _clinicalSystemService.TryFirstTimeRegister();

		[NotNull]
		private RegistrationResult _TryRegisterVision()
			=> _clinicalSystemService.TryFirstTimeRegister();

		/// <summary>
		/// Stores the chosen pair for good, then shows the disclaimer or ends the guide.
		/// </summary>
		private void _PostRegisterAltatecSuccess(LocationType location, int? cdb)
		{
			_UpdateAltatecSettings(location, cdb);
			if (_displaySettings.ShowDisclaimerWindow)
			{
				_SetDisclaimerViewModel();
			}
			else
			{
				_finish();
			}
		}

		private void _PostRegisterSystmOneSuccess()
            => _PostRegisterSuccess();

		private void _PostRegisterVisionSuccess()
            => _PostRegisterSuccess();

		private void _PostRegisterServerSuccess()
            => _PostRegisterSuccess();

		/// <summary>
		/// Common ending for the post-registration handlers that have no settings to store.
		/// </summary>
		private void _PostRegisterSuccess()
		{
			if (_displaySettings.ShowDisclaimerWindow)
			{
				_SetDisclaimerViewModel();
			}
			else
			{
				_finish();
			}
		}

		/// <summary>
		/// Both values are always written together, and a null CDB is passed through as given.
		/// </summary>
		private void _UpdateAltatecSettings(LocationType location, int? orgCdb)
		{
			_settingsService.UpdateLocationType(location);
			_settingsService.UpdateOrganisationAltatecCDB(orgCdb);
		}

		private void _UpdateVisionSettings(VisionRegion region)
		{
			_settingsService.UpdateVisionRegion(region);
		}

		/// <summary>
		/// Stores the tick state before finishing, so an unticked box is saved as false.
		/// </summary>
		private void _OnNextDisclaimer(bool seen)
		{
			_settingsService.UpdateIsDisclaimerTicked(seen);
			_finish();
		}
	}
}
