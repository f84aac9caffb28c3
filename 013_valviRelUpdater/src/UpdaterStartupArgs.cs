/*
 * Holds string constants used as launch argument names. Most take their own member name as their
 * value through `nameof`, while `ForceRunInitialArgs` and `MagicLink` use literal text.
 */
namespace valviRel.Updater
{
  public class UpdaterStartupArgs
  {
    public const string AuthAdminLaunchArgs = nameof(AuthAdminLaunchArgs);
    public const string SetRegStartOnLaunchArgs = nameof(SetRegStartOnLaunchArgs);
    public const string CreateSharedDownloadFolderLaunchArgs = nameof(CreateSharedDownloadFolderLaunchArgs);

    public const string ForceRunInitialArgs = "ForceRunInitial";

    public const string MagicLink = "protocolLauncher";
    public const string UserLaunched = nameof(UserLaunched);
  }
}
