using valviRel.ServiceLayer.Services;

namespace valviRel.Host
{
	public partial class StartupArgsHandler
	{
		/// <summary>
		/// Logs in with the link the protocol launch passed (args: the launch flag, then the link);
		/// a user already logged in is left alone.
		/// </summary>
		private void _StartWithMagicLink(string[] args)
		{
			MagicLinkHelper.PerformArgParseAndLogin(
				args,
				_loginService.IsLoggedIn,
				_loginService.LoginWithPasswordless,
				_loginService.LoginWithPasswordlessById,
				_LogStartupError,
				_LogStartupInformation);
		}
	}
}
