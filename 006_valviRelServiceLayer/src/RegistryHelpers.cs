/*
 * Static helpers that read and write values under two registry keys: SOFTWARE\valviRelMachineData
 * in the local machine hive and SOFTWARE\valviRelChainData in the current user hive. Writing a
 * null value deletes that value instead of storing it. Machine reads open the key read-only and
 * yield null when it is missing. HasAnyUserInstalledChain and every current user helper open
 * through CreateSubKey instead, which creates the key if absent and opens it writable.
 */
using Valvirel.Library.Extensions;
using Microsoft.Win32;

namespace valviRel.ServiceLayer
{
	// Indexed Registry Structure
	//
	// ROOT
	// 	-- SOFTWARE
	// 		-- valviRelMachineData
	//
	
	/// <summary>
	/// Container class containing default values for the Registry
	/// </summary>
	public abstract class RegistryHelperBase
	{
		// Registry Folders
		protected const string _softwareRegSubKey = "SOFTWARE";

		/// <summary>
		/// Returns false without touching the registry when the key or the value name is null.
		/// Deleting a value that does not exist is ignored because DeleteValue is called with
		/// false.
		/// </summary>
		protected static bool _SetClearRegistryKey(RegistryKey registryKey, string key, object value)
		{
			if (registryKey == null || key == null)
			{
				return false;
			}

			if (null != value)
			{
				registryKey.SetValue(key, value);
			}
			else
			{
				registryKey.DeleteValue(key, false);
			}

			return true;
		}

		protected static object? _GetRegistryKeyValue(RegistryKey registryKey, string key)
		{
			return registryKey?.GetValue(key);
		}
	}


	public class MachineRegistryHelper : RegistryHelperBase
	{
		private const string _valvirelRegSubKey = "valviRelMachineData";

		/*
		 * Keys
		 */
		private const string _anyUserinstalledchainKey = "AnyUserInstalledChain";

		public static object? GetMachineRegistryKeyValue(string key)
		{
			return _GetRegistryKeyValue(_GetValvirelMachineKey(), key);
		}

		public static bool SetClearMachineKeyValue(string key, object? value)
		{
			return _SetClearRegistryKey(_GetCreateValvirelMachineKey(), key, value);
		}

		public static bool HasAnyUserInstalledChain()
		{
			// A missing or unparseable value gives null from TryParseBool, which becomes false.
			return ParseObject.TryParseBool(_GetRegistryKeyValue(_GetCreateValvirelMachineKey(), _anyUserinstalledchainKey)) ?? false;
		}

		public static bool SetAnyUserInstalledChain()
		{
			return _SetClearRegistryKey(_GetCreateValvirelMachineKey(), _anyUserinstalledchainKey, true);
		}

		/// <summary>
		/// CreateSubKey opens an existing key or creates it, returning it writable.
		/// </summary>
		private static RegistryKey? _GetCreateValvirelMachineKey()
		{
			return Registry.LocalMachine.CreateSubKey(_softwareRegSubKey)?.CreateSubKey(_valvirelRegSubKey);
		}

		/// <summary>
		/// OpenSubKey opens read-only and gives null when either level is missing, so
		/// GetMachineRegistryKeyValue then returns null.
		/// </summary>
		private static RegistryKey? _GetValvirelMachineKey()
		{
			return Registry.LocalMachine.OpenSubKey(_softwareRegSubKey)?.OpenSubKey(_valvirelRegSubKey);
		}
	}

	public class CurrentUserRegistryHelper : RegistryHelperBase
	{
		private const string _valviRelRegistry = "valviRelChainData";

		public static object? GetCurrentUserRegistryKeyValue(string key)
		{
			return _GetRegistryKeyValue(_GetCurrentUserRegistryKey(), key);
		}

		public static bool SetClearCurrentUserKeyValue(string key, object? value)
		{
			var registryKey = _GetCurrentUserRegistryKey();

			return _SetClearRegistryKey(registryKey, key, value);
		}

		public static RegistryKey GetCurrentUserValviRelRegistryKey()
		{
			return _GetCurrentUserRegistryKey();
		}

		public static RegistryKey? GetCurrentUserStartupAppsKey()
		{
			// Windows starts the programs listed under this Run key when the user logs on.
			return _GetCreateCurrentUserKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
		}
		public static RegistryKey? GetCurrentUserSoftwareRegistryKey()
		{
			return _GetCreateCurrentUserKey(_softwareRegSubKey);
		}

		private static RegistryKey _GetCurrentUserRegistryKey()
		{
			return _GetCreateCurrentUserKey(@"SOFTWARE\valviRelChainData");
		}

		private static RegistryKey _GetCreateCurrentUserKey(string path)
		{
			return Registry.CurrentUser.CreateSubKey(path);
		}

		/// <summary>
		/// Removes the whole valviRelChainData subtree with all its values. DeleteSubKeyTree throws
		/// if that subkey does not exist.
		/// </summary>
		public static void DeleteValviRelRegistryKey()
		{
			_GetCreateCurrentUserKey(_softwareRegSubKey).DeleteSubKeyTree(_valviRelRegistry);
		}
	}
}
