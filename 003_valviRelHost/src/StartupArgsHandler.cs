/*
 * Turns the process's command-line arguments into a Continue or Shutdown decision. The arguments
 * are checked in a fixed order. Magic-link handling runs first and does not end the check. After
 * that, the first matching restart, crash, machine-details or screen-reset argument returns at
 * once. Without any of these, the single-instance rule applies, and user-only Altatec details may
 * be written to the machine, either directly or by restarting as admin.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;

namespace valviRel.Host
{
	public partial class StartupArgsHandler
	{
		private readonly ICloseProcessService _closeProcessService;
		private readonly ISystemCalls _systemCalls;
		private readonly ILocalPersistence _localPersistence;
		private readonly ILoginService _loginService;
		private readonly IReadAppSettings _appSettings;

		public StartupArgsHandler(ICloseProcessService closeProcessService, ISystemCalls systemCalls, ILocalPersistence localPersistence, ILoginService loginService, IReadAppSettings appSettings)
		{
			_closeProcessService = closeProcessService;
			_systemCalls = systemCalls;
			_localPersistence = localPersistence;
			_loginService = loginService;
			_appSettings = appSettings;
		}

		/// <summary>
		/// The first matching check wins, so for ["protocolLauncher", "RestartNormal"] the magic
		/// link is processed and then Continue is returned.
		/// </summary>
		public ChainStartResult ProcessStartArgs(string[] args)
		{
			if (_StartArgsContain(args, "protocolLauncher"))
			{
				_ProcessMagicLinkArgs(args);
			}

			if (_StartArgsContain(args, "RestartNormal"))
			{
				return ChainStartResult.Continue;
			}

			if (_StartArgsContain(args, "PreviousChainCrashed"))
			{
				Serilog.Log.Warning("Process restart from unhandled exception");
				return ChainStartResult.Continue;
			}

			if (_StartArgsContain(args, "MachineAltatecOrgDetails"))
			{
				_localPersistence.PropogateAltatecDetails();
				// This is the argument the admin restart below passes, so that elevated instance
				// only writes the machine details and exits.
				return ChainStartResult.Shutdown;
			}

			if (_StartArgsContain(args, "ResetScreenPosition"))
			{
				_CloseOtherChainsAndResetScreenPosition();
				return ChainStartResult.Continue;
			}

			// prevent multiple Chains running on the same machine
			if (_systemCalls.IsOtherRunningProcessPreferable(false, null) && _appSettings.BlockMultipleChainInstances)
			{
				return ChainStartResult.Shutdown;
			}

			// if detect that we are in on prem mode (the Altatec details are set for this user only)
			if (_localPersistence.GetAltatecCdbLocation() == RegistryLocationType.CurrentUserOnly)
			{
				// if user is admin and altatec registry isn't set in machine - set it
				if (_systemCalls.IsRunningAsAdmin())
				{
					_localPersistence.PropogateAltatecDetails();
				}
				else if (!_systemCalls.IsUACEnabled() && _systemCalls.CanRunAsAdmin())
				{
					// if not running as admin on a non UAC machine that can run as admin then restart as admin
					PerformSafe.Action(() => _systemCalls.RestartCurrentProcessAsAdminSafe("MachineAltatecOrgDetails"), "Error restarting in admin to write Altatec details to machine registry", Serilog.Events.LogEventLevel.Error);
				}
			}

			return ChainStartResult.Continue;
		}

		private void _CloseOtherChainsAndResetScreenPosition()
		{
			// The filter on Id keeps this process from closing itself; a null result skips the
			// closing step.
			var otherChainProcesses = PerformSafe.Perform(() =>
			{
				var thisProcess = _systemCalls.GetCurrentProcessInfo();
				return _systemCalls.GetProcessesByNameForUser(thisProcess.ProcessName).FilterToImmutableArray(x => x.Id != thisProcess.Id).AsNullable();
			}, "Get other Chain Processes", Serilog.Events.LogEventLevel.Error);

			if (otherChainProcesses != null && otherChainProcesses.Value.Any())
			{
				_closeProcessService.CloseChainProcesses(otherChainProcesses.Value);
			}

			var userPreferences = _localPersistence.GetUserPreferences();
			var workflowPreferences = _localPersistence.GetWorkflowPreferences();
			// The previous sizes and positions are logged before both preference sets are cleared.
			Serilog.Log.Information("Chain went off screen:\nWorkflowHeight: {workflowHeight}\nWorkflowWidth: {workflowWidth}\nWindowTop: {windowTop}\nWindowLeft: {windowLeft}", workflowPreferences?.Height, workflowPreferences?.Width, userPreferences?.WindowTop, userPreferences?.WindowLeft);
			_localPersistence.SetUserPreferences(null);
			_localPersistence.SetWorkflowPreferences(null);
		}

		/// <summary>
		/// Matching is by substring, so "--ResetScreenPosition" also matches; null args never
		/// match.
		/// </summary>
		private static bool _StartArgsContain(string[] args, string arg)
		{
			if (args == null)
			{
				return false;
			}
			return args.Any(s => s.Contains(arg));
		}

		private void _ProcessMagicLinkArgs(string[] args)
		{
			// The magic link is handled on its own thread, while the calling thread polls every 50
			// ms until it ends, so startup waits for it to finish.
			var processingThread = new Thread(() => PerformSafe.Action(() => _StartWithMagicLink(args), "Error starting magic link", Serilog.Events.LogEventLevel.Error));
			processingThread.Start();

			while (processingThread.IsAlive)
			{
				Thread.Sleep(50);
			}
		}

		/// <summary>
		/// Prefixes the error message and joins the extra parts with newlines.
		/// </summary>
		private static void _LogStartupError(params string[] additional)
		{
			Serilog.Log.Error("Error starting magic link: " + additional.ToJoinedWithNewline());
		}

		/// <summary>
		/// Same format as _LogStartupError, logged at Information level.
		/// </summary>
		private static void _LogStartupInformation(params string[] additional)
		{
			Serilog.Log.Information("Log Information starting magic link: " + additional.ToJoinedWithNewline());
		}
	}
}
