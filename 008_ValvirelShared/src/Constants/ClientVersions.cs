/*
 * Holds client version thresholds as System.Version values: a sentinel that marks local builds,
 * minimum versions that gate behaviours, and a supported list and a deny list for Chain versions.
 * Most values are literals, but ToolbarRedesignMinimumVersion is read from the attribute on
 * FeatureName.NavigationDesktopRedesign when the type initialises, so the two cannot drift apart.
 */
using System.Collections.Immutable;
using System.Linq;
using System;

namespace valviRel.Shared.Constants
{
	public static class ClientVersions
	{
		public static readonly Version DefaultLocalBuildVersion = new Version(111, 11, 11111, 0);

		/// <summary>
		/// System.Version overloads != to compare the numeric components, so any version equal to
		/// 111.11.11111.0 counts as local, whichever instance holds it.
		/// </summary>
		public static bool IsNotLocalBuildVersion(Version version) => version != DefaultLocalBuildVersion;

		public static readonly Version ChainMinimumVersion = new Version(5, 31, 831, 0);

		public static readonly ImmutableArray<Version> SupportedChainVisionVersions =
			ImmutableArray.Create(new Version(5, 72, 29334, 0));

		/// <summary>
		/// Empty, so a lookup against this list never finds a match.
		/// </summary>
		public static readonly ImmutableArray<Version> ChainVersionsDenyList = ImmutableArray<Version>.Empty;

		public static readonly Version ChainRespectsUnsupportedVersion = new Version(2, 91, 0, 0);

		public static readonly Version UpdaterHandlesChainUpgradeItself = new Version(1, 4, 0, 0);

		public static readonly Version RecordViewDesktopMinimumVersion = new Version(3, 113, 0, 0);

		public static readonly Version FetchDemographicsReturnsSmsConsentVersion = new Version(3, 234, 15324, 0);

		public static readonly Version SelfBookIgnoreAppointmentScrapingOnPartialFailureMinimumVersion = new Version(4, 122, 9560, 0);

		public static Version SelfBookInc566VerifyAppointmentBookingPostApiSuccessV2MinimumVersion = new Version(4, 177, 47810, 0);

		/// <summary>
		/// Single() needs exactly one MinimumRequiredClientVersion tuple; with none, or with the
		/// empty default, it throws, and because this runs in a static initializer the error
		/// surfaces as a TypeInitializationException on first use of ClientVersions.
		/// </summary>
		public static readonly Version ToolbarRedesignMinimumVersion =
			FeatureName.NavigationDesktopRedesign.GetMinimumRequiredClientVersion()
				.Single().version;
	}
}
