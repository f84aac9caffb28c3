using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Updater
{
  public partial class StartupUpdater
  {
    /// <summary>
    /// Starts the newest installed updater (and keeps it in the user's startup programs); a
    /// failure is logged and does not stop the chain.
    /// </summary>
    private void _TryLaunchUpdaterApplication()
      => PerformSafe.Action(() => _StartMostRecentUpdater(_GetValviRelUpdaterFilePathData()), "Launch Updater Application");
  }
}
