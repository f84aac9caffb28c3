using System;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.Guide
{
	/// <summary>
	/// The troubleshooting stage of the onboarding flow, which every flow but the disclaimer ends on.
	/// </summary>
	public partial class WelcomeViewModel
	{
		/// <summary>
		/// Its fields save the location, organisation and region as they are edited, so a retry
		/// registers with what is on screen. Opened on its own (the Troubleshooting flow) it has
		/// no stage to go back to.
		/// </summary>
		private TroubleshootingViewModel _CreateTroubleshootingViewModel(WelcomeViewDisplaySettings.RegistrationFlow registrationFlow, Action previous)
		{
			var (systemType, locations, regions, currentLocation, currentRegion, suggestedOrgCdb) = _lazyInitialState.Value;
			return new TroubleshootingViewModel(systemType, previous,
				registrationFlow != WelcomeViewDisplaySettings.RegistrationFlow.Troubleshooting,
				locations, regions, _PostRegisterSuccess, _clinicalSystemService.TryFirstTimeRegister,
				_uriOpenerService.OpenInstallHelp, _uriOpenerService.OpenEmasManagerDetailedInstructions,
				currentLocation, suggestedOrgCdb, currentRegion, _GetFinalActivationCompleteText(),
				_UpdateAltatecSettings, _UpdateVisionSettings,
				_clinicalSystemService.RestartSystemProvider, _clinicalSystemService.RestartComputer, _setWindowToFront);
		}

		/// <summary>
		/// Opened on its own, the stage first tries to register, and shows the steps for what failed.
		/// </summary>
		private IDisposable _GetTroubleshootingOnlyDisposable(TroubleshootingViewModel troubleshooting)
		{
			var (systemType, _, _, currentLocation, _, suggestedOrgCdb) = _lazyInitialState.Value;
			return _TryAutoRegister(result =>
			{
				if (systemType == PrincipalSystemType.Altatec)
					troubleshooting.InitialiseFromRegistrationAltatec(currentLocation, suggestedOrgCdb, result);
				else
					troubleshooting.InitialiseFromRegistrationVision(result);
			}, troubleshooting.ExternalRegisterSuccess, _clinicalSystemService.TryFirstTimeRegister);
		}
	}
}
