/*
 * Defines attributes that annotate FeatureName enum members and extension methods that read them
 * back by reflection. These answer per-feature questions: default state, module membership, scope,
 * owning capability, environment and agreement gating, client version minimums, alternative names
 * and warning routes. Each query goes through _GetFeatureNameAttrs, which finds the enum field
 * named by the value's ToString. The lookup is wrapped in PerformSafe.PerformWithDefault, which is
 * given a per-query default value and message. FeatureLevelExtensions builds its scope checks on
 * GetFeatureScope, while fixed legacy features are read from the enum type itself rather than from
 * its fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Logging;
using Serilog.Events;
using valviRel.ServiceLayer.Services.AmbientScribe;

namespace valviRel.Shared.Constants
{
	/// <summary>
	/// AllowMultiple is left at false, so a field carries at most one instance and
	/// GetAlternativeNames reads only attrs[0].
	/// </summary>
	[Serializable]
	[AttributeUsage(AttributeTargets.Field)]
	public class AlternativeNamesAttribute : Attribute
	{
		public AlternativeNamesAttribute(params string[] alternativeNames)
		{
			AlternativeNames = alternativeNames.ToImmutableArray();
		}

		public ImmutableArray<string> AlternativeNames { get; }
	}

	/// <summary>
	/// Applied to the FeatureName enum type, possibly several times; GetFixedLegacyFeatures returns
	/// only the name and the enabled flag, not the two version strings.
	/// </summary>
	[Serializable]
	[AttributeUsage(AttributeTargets.Enum, AllowMultiple = true)]
	public class FixedLegacyFeatureAttribute : Attribute
	{
		public FixedLegacyFeatureAttribute(string legacyFeatureName, bool isEnabled, string usedByDesktopClientsUpToVersion = null,
			string usedByWebClientsUpToVersion = null)
		{
			LegacyFeatureName = legacyFeatureName;
			IsEnabled = isEnabled;
			UsedByDesktopClientsUpToVersion = usedByDesktopClientsUpToVersion;
			UsedByWebClientsUpToVersion = usedByWebClientsUpToVersion;
		}

		public string LegacyFeatureName { get; }

		public bool IsEnabled { get; }

		public string UsedByDesktopClientsUpToVersion { get; }
		public string UsedByWebClientsUpToVersion { get; }
	}

	[Serializable]
	[AttributeUsage(AttributeTargets.Field)]
	public class DefaultOn : Attribute { }

	[Serializable]
	[AttributeUsage(AttributeTargets.Field)]
	public class InModule : Attribute { }

	[Serializable]
	[AttributeUsage(AttributeTargets.Field)]
	public class AllowedForUnApprovedUser : Attribute { }

	[Serializable]
	[AttributeUsage(AttributeTargets.Field)]
	public class LogWarningOnEnabling : Attribute
	{
		public LogWarningOnEnabling(SentryAlertRoute alertRoute = default)
		{
			AlertRoute = alertRoute;
		}

		public SentryAlertRoute AlertRoute { get; }
	}

	[Serializable]
	[AttributeUsage(AttributeTargets.Field)]
	public class AllowForEnvironments : Attribute
	{
		/// <summary>
		/// An empty list means the feature is allowed in no environment; see
		/// CanAllowForEnvironment.
		/// </summary>
		public readonly ValvirelEnvironmentType[] AllowedEnvironments;

		public AllowForEnvironments(params ValvirelEnvironmentType[] allowedEnvironments)
		{
			AllowedEnvironments = allowedEnvironments;
		}
	}

	[Serializable]
	[AttributeUsage(AttributeTargets.Field)]
	public class MinimumRequiredClientVersion : Attribute
	{
		public enum DisableMode
		{
			DisableClient,
			DisableFeature
		}

		/// <summary>
		/// toolbarVersion is parsed by new Version, which throws for fewer than two or more than
		/// four components ("5" fails, "5.31" parses). Since attributes are built when reflection
		/// reads them, a bad string only fails at lookup time. exceptWhenFeatureEnabled becomes an
		/// empty array when it is not supplied.
		/// </summary>
		public MinimumRequiredClientVersion(
			DisableMode mode,
			string toolbarVersion,
			FeatureName[] exceptWhenFeatureEnabled = null
		)
		{
			Mode = mode;
			ExceptWhenFeatureEnabled = exceptWhenFeatureEnabled ?? Array.Empty<FeatureName>();
			ToolbarVersion = new Version(toolbarVersion);
		}

		public DisableMode Mode { get; }
		public FeatureName[] ExceptWhenFeatureEnabled { get; }
		public Version ToolbarVersion { get; }
	}

	[Serializable]
	[AttributeUsage(AttributeTargets.Field)]
	public abstract class FeatureScope : Attribute
	{
		/// <summary>
		/// Equals the value GetFeatureScope returns when a field has no scope attribute.
		/// </summary>
		public const Scope Default = Scope.Any;

		public enum Scope
		{
			Any = 0,
			OrgOnly = 1,
			UserOnly = 2
		}

		public abstract Scope Level { get; }

		/// <summary>
		/// Level is never assigned, so it holds the enum default, Scope.Any (0).
		/// </summary>
		public class Any : FeatureScope
		{
			public override Scope Level { get; }
		}

		public class OrgOnly : FeatureScope
		{
			public override Scope Level { get; } = Scope.OrgOnly;
		}

		public class UserOnly : FeatureScope
		{
			public override Scope Level { get; } = Scope.UserOnly;
		}
	}

	/// <summary>
	/// Queries ask for the abstract base type, so GetCustomAttributes also finds nested subclasses
	/// such as FeatureCapability.Inbox; FeatureScope works the same way.
	/// </summary>
	[Serializable]
	[AttributeUsage(AttributeTargets.Field)]
	public abstract class FeatureCapability : Attribute
	{
		public enum Capability
		{
			Appointments,
			Patient,
			Navigation,
			Content,
			ContentPod,
			Inbox,
			Workspaces,
			Integrations,
			Compose,
			Reporting,
			Cohort,
			Conversation,
			Mobile,
			Cwc
		}

		public abstract Capability Owner { get; }

		/// <summary>
		/// Owner is never assigned, so it reports Capability.Appointments, the first enum member
		/// with value 0.
		/// </summary>
		public class Appointments : FeatureCapability
		{
			public override Capability Owner { get; }
		}

		public class Patient : FeatureCapability
		{
			public override Capability Owner { get; } = @Capability.Patient;
		}

		public class Navigation : FeatureCapability
		{
			public override Capability Owner { get; } = @Capability.Navigation;
		}

		public class Content : FeatureCapability
		{
			public override Capability Owner { get; } = @Capability.Content;
		}

		public class ContentPod : FeatureCapability
		{
			public override Capability Owner { get; } = @Capability.ContentPod;
		}

		public class Inbox : FeatureCapability
		{
			public override Capability Owner { get; } = @Capability.Inbox;
		}

		public class Workspaces : FeatureCapability
		{
			public override Capability Owner { get; } = @Capability.Workspaces;
		}

		public class Integrations : FeatureCapability
		{
			public override Capability Owner { get; } = @Capability.Integrations;
		}

		public class Compose : FeatureCapability
		{
			public override Capability Owner { get; } = Capability.Compose;
		}

		public class Reporting : FeatureCapability
		{
			public override Capability Owner { get; } = Capability.Reporting;
		}

		public class Cohort : FeatureCapability
		{
			public override Capability Owner { get; } = Capability.Cohort;
		}

		public class Conversation : FeatureCapability
		{
			public override Capability Owner { get; } = Capability.Conversation;
		}

		public class Mobile : FeatureCapability
		{
			public override Capability Owner { get; } = Capability.Mobile;
		}

		public class Cwc : FeatureCapability
		{
			public override Capability Owner { get; } = Capability.Cwc;
		}
	}

	/// <summary>
	/// Unlike the other attributes here, it has no AttributeUsage or Serializable marking, so by
	/// default it can be applied to any target; no extension method shown reads it.
	/// </summary>
	public abstract class Category : Attribute
	{
		public enum Type
		{
			Rollout,
			Configuration,
			Paid,
			Experiment,
			Operational
		}

		public abstract Type FeatureCategory { get; }

		/// <summary>
		/// FeatureCategory is never assigned, so it reports Type.Rollout, the zero value;
		/// Experiment instead sets its own value in the constructor.
		/// </summary>
		public class Rollout : Category
		{
			public Rollout(string expectedCompletion)
			{
				ExpectedCompletion = expectedCompletion;
			}
			public override Type FeatureCategory { get; }

			public string ExpectedCompletion { get; }
		}

		public class Configuration : Category
		{
			public override Type FeatureCategory { get; } = @Type.Configuration;
		}

		public class Paid : Category
		{
			public override Type FeatureCategory { get; } = @Type.Paid;
		}

		public class Experiment : Category
		{
			public Experiment(string expectedCompletion)
			{
				FeatureCategory = @Type.Experiment;
				ExpectedCompletion = expectedCompletion;
			}
			public override Type FeatureCategory { get; }

			public string ExpectedCompletion { get; }
		}

		public class Operational : Category
		{
			public override Type FeatureCategory { get; } = @Type.Operational;
		}
	}

	[Serializable]
	[AttributeUsage(AttributeTargets.Field)]
	public class ExternallySharedFeature : Attribute { }

	/// <summary>
	/// Any scope allows both kinds of change, OrgOnly blocks user-level changes, and UserOnly
	/// blocks organisation-level ones.
	/// </summary>
	public static class FeatureLevelExtensions
	{
		public static bool CanModifyForUser(this FeatureName feature) => feature.GetFeatureScope().CanModifyForUser();

		public static bool CanModifyForOrganisation(this FeatureName feature) => feature.GetFeatureScope().CanModifyForOrganisation();

		public static bool CanModifyForUser(this FeatureScope.Scope scope) => scope != FeatureScope.Scope.OrgOnly;

		public static bool CanModifyForOrganisation(this FeatureScope.Scope scope) => scope != FeatureScope.Scope.UserOnly;
	}

	[Serializable]
	[AttributeUsage(AttributeTargets.Field)]
	public class MinimumRequiredAgreement : Attribute
	{
		public MinimumRequiredAgreement(AgreementType agreementType, int version)
		{
			Agreement = agreementType;
			Version = version;
		}

		public AgreementType Agreement { get; }

		public int Version { get; }
	}

	public static class FeatureNameExtensions
	{
		/// <summary>
		/// The default passed here is false, so a failed lookup treats the feature as not allowed.
		/// </summary>
		public static bool IsAllowedForUnapprovedUser(this FeatureName feature) => PerformSafe.PerformWithDefault(
			() => feature._GetFeatureNameAttrs<AllowedForUnApprovedUser>().Length != 0, false,
			"Could not get AllowedForUnApprovedUser attribute", LogEventLevel.Error);

		/// <summary>
		/// Yields one tuple per attribute, so the result holds zero or one element; an empty array
		/// is the default passed in.
		/// </summary>
		public static IReadOnlyCollection<(MinimumRequiredClientVersion.DisableMode mode, Version version, FeatureName[] exceptWhenFeatureEnabled)>
			GetMinimumRequiredClientVersion(this FeatureName feature) => PerformSafe.PerformWithDefault(
				() => feature._GetFeatureNameAttrs<MinimumRequiredClientVersion>()
					.Select(a => (a.Mode, a.ToolbarVersion, a.ExceptWhenFeatureEnabled)).ToArray().ToImmutableArray(),
				ImmutableArray<(MinimumRequiredClientVersion.DisableMode, Version, FeatureName[])>.Empty,
				"Could not get MinimumRequiredClientVersion attribute", LogEventLevel.Error);

		public static ImmutableArray<string> GetAlternativeNames(this FeatureName feature) => PerformSafe.PerformWithDefault(
			() =>
			{
				var attrs = feature._GetFeatureNameAttrs<AlternativeNamesAttribute>();

				return attrs.Length == 0 ? ImmutableArray<string>.Empty : attrs[0].AlternativeNames;
			}, ImmutableArray<string>.Empty, "Could not get alternative names attribute", LogEventLevel.Error);

		public static bool CanDisplayFeature(this FeatureName feature) => !feature.IsPartOfModule();

		/// <summary>
		/// The default passed here is true, so a lookup error counts the feature as part of a
		/// module, and CanDisplayFeature then returns false.
		/// </summary>
		public static bool IsPartOfModule(this FeatureName feature) => PerformSafe.PerformWithDefault(
			() => feature._GetFeatureNameAttrs<InModule>().Length != 0, true, "Could not get Feature attribute", LogEventLevel.Error);

		/// <summary>
		/// The default passed here is also true, so an error reports the feature as on by default.
		/// </summary>
		public static bool IsDefaultOn(this FeatureName feature) => PerformSafe.PerformWithDefault(
			() => feature._GetFeatureNameAttrs<DefaultOn>().Length != 0, true, "Could not get DefaultOn attribute", LogEventLevel.Error);

		public static bool IsExternallySharedFeature(this FeatureName feature) => PerformSafe.PerformWithDefault(
			() => feature._GetFeatureNameAttrs<ExternallySharedFeature>().Length != 0, false,
			"Could not get ExternallySharedFeature attribute", LogEventLevel.Error);

		/// <summary>
		/// Returns the capability's enum name, such as "Inbox", or an empty string when no
		/// capability attribute is present.
		/// </summary>
		public static string GetFeatureCapability(this FeatureName feature) => PerformSafe.PerformWithDefault(
			() =>
			{
				var attrs = feature._GetFeatureNameAttrs<FeatureCapability>();

				return attrs.Length == 0 ? string.Empty : attrs[0].Owner.ToString();
			}, string.Empty, "Could not get FeatureCapability attribute", LogEventLevel.Error);

		/// <summary>
		/// Returns whether a LogWarningOnEnabling attribute is present and passes its AlertRoute
		/// out; without one, the result is false and alertRoute holds its type's default.
		/// </summary>
		public static bool ShouldWarnOnEnabling(this FeatureName feature, out SentryAlertRoute alertRoute)
		{
			var result = PerformSafe.PerformWithDefault(
				() =>
				{
					var attrs = feature._GetFeatureNameAttrs<LogWarningOnEnabling>();
					var attr = attrs.FirstOrDefault();
					if (attr != null) return (true, attr.AlertRoute);

					return (false, default(SentryAlertRoute));
				}, (false, default(SentryAlertRoute)), "Could not get LogWarningOnEnabling attribute", LogEventLevel.Error);

			alertRoute = result.Item2;
			return result.Item1;
		}

		/// <summary>
		/// No attribute means allowed everywhere; with one, the current environment must be listed,
		/// so an attribute with no arguments allows none. The default passed here is false.
		/// </summary>
		public static bool CanAllowForEnvironment(this FeatureName feature, ValvirelEnvironmentType currentEnvironment) =>
			PerformSafe.PerformWithDefault(() =>
			{
				var attrs = feature._GetFeatureNameAttrs<AllowForEnvironments>();
				var attr = attrs.FirstOrDefault();
				return attr == null || attr.AllowedEnvironments.Contains(currentEnvironment);
			}, false, "Could not get AllowForEnvironments attribute", LogEventLevel.Error);

		public static FeatureScope.Scope GetFeatureScope(this FeatureName feature) => PerformSafe.PerformWithDefault(
			() =>
			{
				var attrs = feature._GetFeatureNameAttrs<FeatureScope>();

				return attrs.Length == 0 ? FeatureScope.Scope.Any : attrs[0].Level;
			}, FeatureScope.Scope.Any, "Could not get FeatureLevel attribute", LogEventLevel.Error);

		/// <summary>
		/// Puts the enum name first, then the alternative names in declared order, keeping
		/// duplicates.
		/// </summary>
		public static ImmutableArray<string> GetNameAndAlternativeNames(this FeatureName name) =>
			new[] { name.ToString() }.Concat(name.GetAlternativeNames()).ToImmutableArray();

		/// <summary>
		/// The order is name, then description, then alternative names.
		/// </summary>
		public static ImmutableArray<string> GetNameDescriptionAndAlternativeNames(this FeatureName feature) =>
			new[] { feature.ToString(), feature.GetDescription() }.Concat(feature.GetAlternativeNames()).ToImmutableArray();

		/// <summary>
		/// Reads attributes from the FeatureName type itself rather than its fields, in the order
		/// reflection returns them.
		/// </summary>
		public static ImmutableArray<(string legacyFeatureName, bool isEnabled)> GetFixedLegacyFeatures() =>
			PerformSafe.PerformWithDefault(() =>
				typeof(FeatureName)
					.GetCustomAttributes(typeof(FixedLegacyFeatureAttribute))
					.OfType<FixedLegacyFeatureAttribute>()
					.ToImmutableArray(x => (x.LegacyFeatureName, x.IsEnabled)),
				ImmutableArray<(string, bool)>.Empty, "Could not get fixed legacy enabled Features", LogEventLevel.Error);

        /// <summary>
        /// No attribute means no agreement is needed; otherwise the type must match and the signed
        /// version must reach the required one, so required 2 passes with 3 signed but fails with
        /// 1. The default passed here is false.
        /// </summary>
        public static bool CanFeatureBeEnabledForAgreementType(this FeatureName feature, AgreementType agreementType,
			int versionSigned) =>
			PerformSafe.PerformWithDefault(() =>
			{
				var attrs = feature._GetFeatureNameAttrs<MinimumRequiredAgreement>();
				if (attrs.Length == 0)
				{
					return true;
				}

				return attrs.Any(attr => attr.Agreement == agreementType && attr.Version <= versionSigned);
			}, false, "Could not get MinimumRequiredAgreement", LogEventLevel.Error);

		/// <summary>
		/// A value with no named member, such as a cast integer, gives a number string, so
		/// GetRuntimeField returns null and the call throws. Inherit is false, and the cast to T[]
		/// relies on the runtime returning an array of the requested attribute type.
		/// </summary>
		private static T[] _GetFeatureNameAttrs<T>(this FeatureName feature)
			where T : Attribute => (T[])typeof(FeatureName).GetRuntimeField(feature.ToString()).GetCustomAttributes(typeof(T), false);
	}
}
