/*
 * Builds the status tag shown for a thread participant. It picks icon and text brushes from the
 * user's status and a parenthesised application label from the machine context.
 * GetUserStatusTagItem combines both and hands them, with the user, to TagItem.FromUserFull. All
 * three helpers are static and share no state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Media;
using valviRel.Desktop.Shared.Analytics;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Clinic;
using valviRel.UI.MessagePatient;
using valviRel.UI.MessagePatient.ViewModels;
using valviRel.UI.MessagePatient.Views;
using valviRel.UI.MessageTemplates;
using valviRel.UI.Patient;
using valviRel.UI.Pharmacy;
using valviRel.UI.Pharmacy.Controls.PharmacySearch;
using valviRel.UI.Pharmacy.Providers;
using valviRel.UI.Pharmacy.Views;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Utilities;
using valviRel.UI.Utilities;
using Valvirel.Library.Extensions;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Extensions.Logging;
using Sentry;

namespace valviRel.UI.PatientThread
{
	public partial class PatientThreadViewModel : ViewModelBase, IPatientThreadViewModel, IPatientThreadItemsViewModel, IDisposable, IPatientThreadActionsViewModel
	{
		/// <summary>
		/// Returns the icon brush first and the text brush second; the caller reads them by tuple
		/// name.
		/// </summary>
		internal static (Brush icon, Brush text) GetUserStatusColours(UserStatusType type)
		{
			// Any status other than Online, Idle or Offline throws, so a new UserStatusType
			// value needs a colour pair here before its tag can be built.
			return type switch
			{
				UserStatusType.Online => (BrushesHelper.AccentColourBrush, BrushesHelper.AccentColourBrush),
				UserStatusType.Idle => (BrushesHelper.Yellow130, BrushesHelper.Yellow130),
				UserStatusType.Offline => (BrushesHelper.GreyScale.Metal, BrushesHelper.GreyScale.Stone),
				_ => throw new ArgumentOutOfRangeException(nameof(type), type, message: null)
			};
		}

		internal static string? GetUserStatusApplicationText(PatientThreadUserStatus status)
		{
			// Offline tags never carry an application label; every other status gets one.
			if (status.Status == UserStatusType.Offline)
			{
				return null;
			}

			// A missing MachineContext makes appType null, which falls through to the
			// unknown-location label.
			string? appType = status.MachineContext?.ToDisplay();

			// Blank or whitespace display text is treated like null, so a context whose ToDisplay
			// returns "Web" gives "(Web)", while one returning "  " gives "(unknown location)".
			if (!appType.IsNullEmptyOrWhiteSpace())
			{
				return $"({appType})";
			}

			return "(unknown location)";
		}

		/// <summary>
		/// hasDuplicateName is passed through unchanged.
		/// </summary>
		internal static TagItem GetUserStatusTagItem(
			PatientThreadUserStatus status,
			bool hasDuplicateName)
		{
			PatientThreadUser patientThreadUser = status.User;

			string? userStatusApplicationText = GetUserStatusApplicationText(status);

			// Only Offline uses different brushes for icon and text.
			var colours = GetUserStatusColours(status.Status);

			return TagItem.FromUserFull(patientThreadUser, hasDuplicateName, colours.icon, colours.text, userStatusApplicationText, status.Status);
		}
	}
}
