/*
 * Turns an assignee into display text for bindings, and keeps a short-lived cache of attachment
 * providers for each patient. HandleCachedAttachmentsForProvider first prunes the cache by age and
 * by an optional patient to drop. It then returns the cached provider for the requested patient,
 * or creates one through the supplied factory and stores it. The cache list is replaced wholesale
 * on each change rather than edited in place.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Windows.Data;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.Patient;

namespace valviRel.UI.ExternalEmail
{
	/// <summary>
	/// Used for displaying an assignee to the user
	/// </summary>
	public class AssigneeToDisplayConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Null, any non-assignee value and any AssigneeBase subtype not matched below all fall
			// through to "unknown".
			if (value is AssigneeBase assignee)
			{
				switch (assignee)
				{
					case UserAssignee ac:
						return ac.User.Name;
					case UserGroupAssignee ag:
						// Groups read as a phrase; for example, a group named Nurses shows as "the
						// Nurses group".
						return $"the {ag.UserGroup.Name} group";
				}
			}
			return "unknown";
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way only: DoNothing tells the binding to leave the source value unchanged.
			return Binding.DoNothing;
		}
	}

	public class CachedAttachmentsFromProvider
	{
		/// <summary>
		/// Entries older than this, counted from when they were added, are dropped on the next
		/// call; cache hits do not renew them.
		/// </summary>
		private static readonly TimeSpan _cacheStaleSpan = TimeSpan.FromMinutes(10);
		
		private readonly Valvirel.Library.Extensions.ISystemCalls _systemCalls;
		private readonly Func<PatientIdentity, UI.Shared.Attachments.AttachmentsFromProvider> _fnCreate;

		private System.Collections.Immutable.ImmutableList<(
			DateTimeOffset, // Time created
			PatientIdentity,
			UI.Shared.Attachments.AttachmentsFromProvider)>
			_cacheAttachmentsByPatient = System.Collections.Immutable.ImmutableList<(
				DateTimeOffset,
				PatientIdentity,
				UI.Shared.Attachments.AttachmentsFromProvider)>.Empty;

		public CachedAttachmentsFromProvider(
			Valvirel.Library.Extensions.ISystemCalls systemCalls,
			Func<PatientIdentity, UI.Shared.Attachments.AttachmentsFromProvider> fnCreate)
		{
			_systemCalls = systemCalls;
			_fnCreate = fnCreate;
		}
		public Shared.Attachments.AttachmentsFromProvider HandleCachedAttachmentsForProvider(
			PatientIdentity createPatient, PatientIdentity removePatient)
		{
			var now = _systemCalls.DateTimeOffsetNow;
			var staleBefore = now.Add(-_cacheStaleSpan);
			// A removal request for the same patient being created is ignored, so that patient's
			// entry survives and is reused.
			var checkedRemovePatient =
				removePatient is {} && !removePatient.IdentifiesSamePatient(createPatient)
					? removePatient
					: null;
			_cacheAttachmentsByPatient =
				_cacheAttachmentsByPatient
					.Where(p =>
							p.Item1 >= staleBefore
							&& (checkedRemovePatient is null || !p.Item2.IdentifiesSamePatient(checkedRemovePatient)))
					.ToImmutableList();

			// A null patient bypasses the cache: each such call gets a fresh provider, and it is
			// never stored.
			if (createPatient is null) return _fnCreate(null);
			
			var existingPair =
				_cacheAttachmentsByPatient
					.Where(x =>x.Item2.IdentifiesSamePatient(createPatient))
					.Select(x => x.Item3)
					.FirstOrDefault();
			if (existingPair is {}) return existingPair;

			var newPair = _fnCreate(createPatient);
			// The stored time is the creation time, so an entry added 11 minutes before a later
			// call is pruned by that call and then rebuilt.
			_cacheAttachmentsByPatient = _cacheAttachmentsByPatient.Add((now, createPatient, newPair));
			return newPair;
		}
	}
}
