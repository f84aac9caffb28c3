/*
 * Chooses the real OCR screen grabber or the empty one by matching the operating system name read
 * through the registry helper.
 */
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI;
using Serilog;

namespace valviRel.Host.Services
{
	public class ScreenGrabServiceFactory : IScreenGrabServiceFactory
	{
		readonly IRegistryHelper _registryHelper;

		public ScreenGrabServiceFactory(IRegistryHelper registryHelper)
		{
			_registryHelper = registryHelper;
		}

		public IScreenGrabService GetService()
		{
			var machineOs = _registryHelper.GetMachineOs();
			// Substring matches, so "Windows 10 Pro" gets OCR while any other name falls through.
			if (machineOs.Contains("Windows 10") ||
				machineOs.Contains("Windows Server 2016") ||
				machineOs.Contains("Windows Server 2019"))
			{
				return new ScreenGrabService();
			}

			Log.Verbose("OCR not supported for {machineOs}", machineOs);
			return new NullScreenGrabService();
		}
	}
}
