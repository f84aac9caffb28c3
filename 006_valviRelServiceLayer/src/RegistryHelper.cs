/*
 * Reads Windows registry values to report the installed WebView2 runtime version and the machine's
 * OS product name. Both lookups return a text status instead of throwing: any exception is logged
 * and turned into "Unable to access Registry". The WebView2 check tries the machine-wide key first
 * and falls back to the current user's key, paired with an enum saying where the version was
 * found.
 */
using System;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions;
using Serilog;
using ExtensionsStringExtensions = Valvirel.Library.Extensions.StringExtensions;

namespace valviRel.ServiceLayer
{
	public class RegistryHelper : IRegistryHelper
	{
		private readonly ISystemCalls _systemCalls;

		/// <summary>
		/// A 64-bit OS keeps this machine-wide entry under the WOW6432Node branch, while a 32-bit
		/// OS reads the general key below.
		/// </summary>
		private const string _webView2LocalRegKey64bit = @"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
		private const string _webView2GeneralRegKey = @"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
		private const string _webView2VersionString = "pv";
		private const string _webView2InvalidVersion = "0.0.0.0";

		private const string _machineOsRegKey = @"Software\Microsoft\Windows NT\CurrentVersion";
		private const string _machineOsProductNameString = "productName";

		public RegistryHelper(ISystemCalls systemCalls)
		{
			_systemCalls = systemCalls;
		}
		
		public (string, Webview2InstallationType) GetInstalledWebView2RuntimeVersion()
		{
			try
			{
				var machineVersion = _systemCalls.Is64BitOperatingSystem() ? _Get64BitWebView2RuntimeVersion() : _Get32BitWebView2RuntimeVersion();
				if(!ExtensionsStringExtensions.IsNullEmptyOrWhiteSpace(machineVersion) && !machineVersion.Equals(_webView2InvalidVersion))
				{
					return (machineVersion, Webview2InstallationType.Machine);
				}
				
				var userVersion = _systemCalls.ReadCurrentUserRegistryStringValue(_webView2GeneralRegKey, _webView2VersionString);
				if (!ExtensionsStringExtensions.IsNullEmptyOrWhiteSpace(userVersion) && !userVersion.Equals(_webView2InvalidVersion))
				{
					return (userVersion, Webview2InstallationType.User);
				}
				

				return ("Not installed", Webview2InstallationType.NotInstalled);
			}
			catch (Exception x)
			{
				// Logged at Information level, because a failed read is reported to the caller as
				// FetchFailed.
				Log.Information(x, "Exception thrown while trying to get WebView2 runtime from Registry");
				return ("Unable to access Registry", Webview2InstallationType.FetchFailed);
			}
		}

		public string GetMachineOs()
		{
			try
			{
				// A missing value gives "Undefined", while a failed read gives the exception text
				// below.
				return _systemCalls.ReadLocalMachineStringValue(_machineOsRegKey, _machineOsProductNameString) ?? "Undefined";
			}
			catch (Exception x)
			{
				Log.Information(x, "Exception thrown while trying to get machine OS from Registry");
				return "Unable to access Registry";
			}
		}

		private string _Get64BitWebView2RuntimeVersion()
		{
			return _systemCalls.ReadLocalMachineStringValue(_webView2LocalRegKey64bit, _webView2VersionString);
		}

		private string _Get32BitWebView2RuntimeVersion()
		{
			return _systemCalls.ReadLocalMachineStringValue(_webView2GeneralRegKey, _webView2VersionString);
		}
	}
}
