/*
 * Drives the updater window as a sequence of page view models. Each page is paired with an action
 * that runs when it becomes current. In installer mode the flow is Welcome, then chain install,
 * then machine install (only when the background `ShouldInstallMachineUpdater` check returns
 * true), then Finish, then the background routine page. Otherwise only the background page is
 * used. `_MoveToNextModel` switches the current page, runs its action and raises the change
 * notification for `CurrentViewModel`.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Updater.FirstInstall;
using valviRel.Updater.Services;
using valviRel.UI;
using valviRel.UI.ChainWarnings;
using Serilog;

namespace valviRel.Updater
{
  public class MainWindowViewModel : ViewModelBase, IDisposable
  {
    private readonly IUriOpenerService _uriOpenerService;
    private readonly IApiConstants _apiConstants;
    /// <summary>
    /// Built once in the constructor; its first entry becomes the starting page, and `Dispose`
    /// walks it.
    /// </summary>
    private readonly ImmutableList<ModelAction> _modelActions;

    private ModelAction _currentModelAction;
    private bool _showCloseButton;
    private bool _showMinimizeButton;

    public MainWindowViewModel(
      IDesktopSchedulerProvider schedulerProvider,
      ISystemCalls systemCalls,
      IUpdaterService updaterService,
      IUriOpenerService uriOpenerService,
      IApiConstants apiConstants,
      bool shouldLaunchInstallerUi,
      bool forceRunInit,
      bool forceUpgradeToLatest,
      Action hideWindow)
    {
      _uriOpenerService = uriOpenerService;
      _apiConstants = apiConstants;

      // Shared final page for both modes. Becoming current starts the background routine, hides
      // the window and shows the minimize button.
      var backgroundViewModel =
        ModelAction.CreateWithAssignAction(
          new BackgroundRoutineViewModel(schedulerProvider, updaterService, forceRunInit),
          model =>
          {
            model.BeginRoutine();
            hideWindow();
            ShowMinimizeButton = true;
          });

      Log.Verbose(
        $"Updater Main UI\nShouldLaunchInstallerUI: {shouldLaunchInstallerUi}\nForceRunInitial: {forceRunInit}");

      // Initial button states are set on the fields directly, so no change notification fires
      // during construction.
      if (shouldLaunchInstallerUi)
      {
        _showCloseButton = true;
        _showMinimizeButton = false;
        _modelActions = _CreateInstallRoutineActions(schedulerProvider, systemCalls, updaterService, uriOpenerService, backgroundViewModel, forceUpgradeToLatest);
      }
      else
      {
        _showCloseButton = false;
        _showMinimizeButton = true;
        _modelActions = ImmutableList.Create(backgroundViewModel);
      }

      // In installer mode the first page is Welcome with an empty action. Otherwise the background
      // routine starts right here in the constructor.
      var firstModel = _modelActions[index: 0];
      _currentModelAction = firstModel;
      firstModel.OnAssigned();
    }

    public bool ShowCloseButton
    {
      get => _showCloseButton;
      private set => SetProperty(ref _showCloseButton, value);
    }

    public bool ShowMinimizeButton
    {
      get => _showMinimizeButton;
      private set => SetProperty(ref _showMinimizeButton, value);
    }

    public ViewModelBase CurrentViewModel => _currentModelAction?.Model;

    /// <summary>
    /// Jumps to the unsupported-chain page; nothing runs when it is assigned.
    /// </summary>
    public void ShowInvalidChainVersion() =>
      _MoveToNextModel(
        ModelAction.CreateWithAssignAction(
          UnsupportedChainVersionViewModel.CreateChainInvalid(_uriOpenerService, _apiConstants),
          Actions.Empty));

    /// <summary>
    /// Only page models that implement `IDisposable` are disposed.
    /// </summary>
    public void Dispose() =>
      _modelActions
        .Select(x => x.Model)
        .OfType<IDisposable>()
        .ForEach(x => x.Dispose());

    private ImmutableList<ModelAction> _CreateInstallRoutineActions(
      IDesktopSchedulerProvider schedulerProvider,
      ISystemCalls systemCalls,
      IUpdaterService updaterService,
      IUriOpenerService uriOpenerService,
      ModelAction backgroundViewModel,
      bool forceUpgradeToLatest)
    {
      // Cancelled when the user leaves the Finish page, which signals the chain-process closing
      // task started on the next line; that task's result is not kept.
      var tokenSource = new CancellationTokenSource();
      updaterService.CreateCloseChainProcessesTask(tokenSource.Token);

      //We will call this _Then_ call the UI for the chaininstall, so Welcome->InstallChain->{if}InstallMachine->...
      var taskShouldInstallMachine = systemCalls.TaskRun(updaterService.ShouldInstallMachineUpdater);

      // Declared null first so earlier pages' callbacks can name later pages; the lambdas read
      // these variables when invoked, after all have been assigned.
      ModelAction installChain = null;
      ModelAction installMachine = null;
      ModelAction finish = null;

      var welcome =
        ModelAction.CreateWithAssignAction(
          new WelcomeViewModel(onNext: () => _MoveToNextModel(installChain)),
          Actions.Empty);

      installChain =
        ModelAction.CreateWithAssignAction(
          new InstallViewModel(
            schedulerProvider,
            context: "Valvirel Desktop",
            showSkipOnError: false,
            () => updaterService.PerformChainInstall(forceUpgradeToLatest),
            () =>
            {
              // Blocks on `.Result` if the machine check, started before the pages were built, has
              // not finished yet.
              var shouldInstallMachine = taskShouldInstallMachine.Result;
              _MoveToNextModel(shouldInstallMachine ? installMachine : finish);
            }),
          x => x.StartInstall());

      installMachine =
        ModelAction.CreateWithAssignAction(
          new InstallViewModel(
            schedulerProvider,
            context: "All Users",
            showSkipOnError: true,
            updaterService.PerformMachineUpdaterInstall,
            () => _MoveToNextModel(finish)),
          x => x.StartInstall());

      // On arrival, the close button is hidden and the page is filled with the current install
      // state and Windows user name.
      finish = ModelAction.CreateWithAssignAction(
        new FinishViewModel(
          onLaunchValviRelSupport: uriOpenerService.OpenGetHelpPage,
          onNext: async () =>
          {
            tokenSource.Cancel();

            // If the launch fails, there is no pause and the flow moves straight to the background
            // page.
            await _LaunchChainAndPause(systemCalls, updaterService);

            _MoveToNextModel(backgroundViewModel);
          }),
        x =>
        {
          ShowCloseButton = false;
          x.UpdateState(updaterService.GetInstallState(), systemCalls.CurrentWindowsUserNameSafe());
        });

      return
        ImmutableList.ToImmutableList(
          new[]
          {
            welcome,
            installChain,
            installMachine,
            finish,
            backgroundViewModel,
          });
    }

    private void _MoveToNextModel(ModelAction modelAction)
    {
      // Moving to the current page again would rerun its action (for the background page, starting
      // the routine and hiding the window again), so it is ignored.
      if (ReferenceEquals(_currentModelAction, modelAction))
      {
        return;
      }

      _currentModelAction = modelAction;
      // The action runs before the notification, so the view sees a page that has already been
      // started.
      _currentModelAction.OnAssigned();
      OnPropertyChanged(nameof(CurrentViewModel));
    }

    private static async Task _LaunchChainAndPause(ISystemCalls systemCalls, IUpdaterService updaterService)
    {
      if (!updaterService.LaunchChain())
      {
        return;
      }

      // A three-second pause after a successful launch before switching pages.
      await systemCalls.TaskDelay(sleepSpan: TimeSpan.FromSeconds(3));
    }

    /// <summary>
    /// Pairs a page model with the action to run each time it becomes current.
    /// </summary>
    private class ModelAction
    {
      /// <summary>
      /// The closure captures the typed model, so `onAssigned` receives `T` without a cast while
      /// `Model` is exposed as `ViewModelBase`.
      /// </summary>
      public static ModelAction CreateWithAssignAction<T>(T model, Action<T> onAssigned)
        where T : ViewModelBase =>
          new ModelAction(model, onAssigned: () => onAssigned(model));

      private ModelAction(ViewModelBase model, Action onAssigned)
      {
        Model = model;
        OnAssigned = onAssigned;
      }

      public ViewModelBase Model { get; }
      public Action OnAssigned { get; }
    }
  }
}
