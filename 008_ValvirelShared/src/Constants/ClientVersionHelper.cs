/*
 * Decides whether a client version passes a minimum-version check.
 */
using System;

namespace valviRel.Shared.Constants
{
	public static class ClientVersionHelper
	{
		public static bool IsClientVersionNullOrValid(Version clientVersion, Version minimum)
		{
			// A null version, the default local build version, or any version at or above the
			// minimum passes.
			return clientVersion == null || clientVersion >= minimum || clientVersion == ClientVersions.DefaultLocalBuildVersion;
		}
	}
}
