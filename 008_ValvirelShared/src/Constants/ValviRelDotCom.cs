using System;
using System.Collections.Immutable;
using System.Web;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;

namespace valviRel.Shared.Constants
{
	/// <summary>
	/// Encapsulates all urls to the Main Site.
	/// </summary>
	public static class ValviRelDotCom
	{
		/// <summary>
		/// These are fixed absolute addresses. Unlike the Build methods below, they do not take a
		/// base URL.
		/// </summary>
		public const string Home = "https://www.valvirel.com";
		public const string Contact = "https://www.valvirel.com/contact-us";
		public const string GetChainRequirementsPage = "https://www.valvirel.com/get-chain-requirements";
		public const string ChainSetUp = "https://www.valvirel.com/chain-install";
		public const string ErrorPage = "https://www.valvirel.com/error";
		public const string InstallHelpPage = "https://www.valvirel.com/install-help";
		public const string GetHelpPage = "https://www.valvirel.com/get-help";
		public const string ChainSmsPage = "https://www.valvirel.com/chainsms";
		public const string ChainSmsPremiumFeaturesPage = "https://www.valvirel.com/sms-features";
		public const string EnterpriseInstallPage = "https://www.valvirel.com/enterprise-install";
		public const string GetChainPageLegacy = "https://www.valvirel.com/get-chain";
		public const string Signup = "https://www.valvirel.com/sign-up";
		public const string ExistingUserDownload = "https://www.valvirel.com/existing-user-install-download";
		public const string DataProcessingAgreement = "https://www.valvirel.com/data-processing-agreement";
		public const string PrivacyPolicy = "https://www.valvirel.com/privacy-policy";
		public const string SecurityAndPrivacyPrinciples = "https://www.valvirel.com/security-for-healthcare-professionals";
		public const string TermsAndConditions = "https://www.valvirel.com/terms-and-conditions";
		public const string SmsMaterials = "https://www.valvirel.com/sms-materials";
		public const string Faqs = "https://www.valvirel.com/faqs";
		public const string CaseStudiesPage = "https://www.valvirel.com/case-studies-main";
		public const string Fleming = "https://www.valvirel.com/video-consultation-for-nhs-trusts";
		public const string RecordViewDataProcessingPage = "https://www.valvirel.com/record-view/feature-detailed";
		public const string SecondaryCarePage = "https://www.valvirel.com/secondary-care";
		/// <summary>
		/// Url to the main site's reset password page that sends emails.
		/// </summary>
		/// <param name="baseUrl">Main site url to be prepended</param>
		/// <param name="email">The email address that the user has entered that will be requesting a password change</param>
		/// <returns>Fully build url needed for watching when a user goes to the password reset page.</returns>
		public static string BuildForgotPassword(string baseUrl, string email) => $"{baseUrl}/forgot-password?Email={_Escape(email)}";

		/// <summary>
		/// Url to the main site's manage user's page that's used to update user details.
		/// </summary>
		public static string ManageUser => "/practices/settings/profile";

		/// <summary>
		/// Url to the register page which includes the chain download button.
		/// </summary>
		/// <param name="baseUrl">Main site URL to be prepended</param>
		public static string BuildRegisterPage(string baseUrl) => $"{baseUrl}/register";

		/// <summary>
		/// Url to the SSO authentication page that allows access to (Chain Desktop) when a user has been authenticated.
		/// </summary>
		/// <param name="baseUrl">Main site url to be prepended</param>
		/// <param name="loginCorrelationId">A unqiue guid for login purposes (same one that gets stored in Chain Desktop)</param>
		/// <returns>Fully build url needed to ask for a 9-word token</returns>
		public static string BuildSsoAuthenticationDesktopUrl(string baseUrl, string loginCorrelationId)
		{
			// The whole "loginCorrelationId=...&usingUserId=true" pair is encoded into one state
			// value. Its '&' and '=' stay inside state instead of splitting into separate
			// parameters, e.g. state=loginCorrelationId%3dabc%26usingUserId%3dtrue.
			var urlEscapedLoginCorrelationId = HttpUtility.UrlEncode($"loginCorrelationId={loginCorrelationId}&usingUserId=true");
			return $"{baseUrl}/openidconnect/authenticatedesktop?returnUrl=/desktop-launch&state={urlEscapedLoginCorrelationId}";
		}

		/// <summary>
		/// Url to the web login page for Chain SMS with SSO details stored in it ready to be used to authenticate a user.
		/// </summary>
		/// <param name="baseUrl">Main site url to be prepended</param>
		/// <param name="loginCorrelationId">A unqiue guid for login purposes (same one that gets stored in Chain Desktop)</param>
		/// <returns>Fully build url needed for Chain SMS SSO</returns>
		public static string BuildWebLoginPage(string baseUrl, string loginCorrelationId) =>
			$"{baseUrl}/login?product=1&showLoginForm=true&usingUserId=true&loginCorrelationId={loginCorrelationId}";
		
		/// <summary>
		/// Url to the confirm email page which includes a return URL to pass to main site API to determine how the user end up here.
		/// Example use case returning to the web app or the userId so we can authenticate post verify.
		/// </summary>
		/// <param name="baseUrl">Main site URL</param>
		/// <param name="query">QueryString attached to Base URL.</param>
		public static string BuildConfirmEmailVerifyUrl(string baseUrl, string query) => $"{baseUrl}/confirm-email-verify{query}";

		/// <summary>
		/// Url to the forgot password email page
		/// Example use case would be to send a reset password link back to the desktop app or a user clicking on forgot password on the web app.
		/// </summary>
		/// <param name="baseUrl">Main site URL</param>
		/// <param name="email">Email</param>
		/// <param name="product">ProductId</param>
		public static string BuildForgotPasswordUrl(string baseUrl, string email, string product)
		{
			// ParseQueryString(string.Empty) gives an empty collection whose ToString URL-encodes
			// each value. A '+' or '@' in the email therefore arrives encoded, not as a space or
			// raw character.
			var query = HttpUtility.ParseQueryString(string.Empty);
			query["Email"] = email;
			// A null or empty product adds no parameter, leaving only Email in the query.
			if (!string.IsNullOrEmpty(product))
			{
				query["product"] = product;
			}
			return $"{baseUrl}/forgot-password?{query}";
		}

		/// <summary>
		/// In these route builders, a null workspace falls back to the practices list instead of a
		/// workspace page.
		/// </summary>
		public static string BuildPatientTriageRoute(int? workspaceId) =>
			workspaceId == null ? $"/Practices" : $"/Practices/{workspaceId}/patient-triage";

		public static string BuildPracticeBatchMessagesRoute(int? workspaceId) =>
			workspaceId == null ? $"/Practices" : $"/Practices/{workspaceId}/batch-messaging";

		/// <summary>
		/// Unlike its neighbours, a null workspace here falls back to the site root.
		/// </summary>
		public static string BuildBatchMessagesRoute(int? workspaceId) =>
			workspaceId == null ? $"/" : $"/w/{workspaceId}/batch-messages";

		public static string BuildBatchMessageChooserRoute(int? workspaceId) =>
			workspaceId == null ? $"/Practices" : $"/Practices/{workspaceId}/batch-messaging-choose";

		public static string BuildManagePracticeRoute(int? workspaceId) =>
			workspaceId == null ? $"/Practices" : $"/Practices/{workspaceId}/details";

		public static string BuildManagePracticeUsersRoute(int? workspaceId) =>
			workspaceId == null ? $"/Practices" : $"/Practices/{workspaceId}/practice-users";

		public static string BuildDeliveryReceiptsRoute(int? workspaceId) =>
			workspaceId == null ? $"/Practices" : $"/Practices/{workspaceId}/delivery-receipts";

		public static string BuildScheduledMessagesRoute(int? workspaceId) =>
			workspaceId == null ? $"/Practices" : $"/Practices/{workspaceId}/delayed-messages";

		/// <summary>
		/// This overload always sends referrer=none and uses the "RecordView/OptIn" path. The
		/// two-argument overload below uses "record-view-opt-in" instead.
		/// </summary>
		public static string BuildRecordViewOptInRoute(int? workspaceId) =>
			workspaceId == null ? $"/Practices?referrer=none" : $"/Practices/{workspaceId}/RecordView/OptIn?referrer=none";

		public static string BuildRecordViewOptInRouteTooltip(int? workspaceId, string referrer) =>
			workspaceId == null ? $"/Practices?referrer={referrer}" : $"/Practices/{workspaceId}/RecordView/OptIn?referrer={referrer}";

		public static string BuildRecordViewOptInRoute(int? workspaceId, string referrer) =>
			workspaceId == null ? $"/Practices?referrer={referrer}" : $"/Practices/{workspaceId}/record-view-opt-in?referrer={referrer}";

		public static string BuildRecordViewTestPatientRoute => $"/remote-record-view/medical-record?request=example";

		/// <summary>
		/// There is no null check, so a null workspace leaves an empty segment:
		/// "/organisations//reporting?navigationOrigin=Desktop".
		/// </summary>
		public static string BuildReportingRoute(int? workspaceId) => $"/organisations/{workspaceId}/reporting?navigationOrigin=Desktop";

		public static string BuildInhalerRemindersRoute(int? workspaceId) =>
			workspaceId == null ? $"/Practices" : $"/Practices/{workspaceId}/inhaler-reminders";

		public static string BuildRedirectInhalerRemindersRoute(int? workspaceId) =>
			workspaceId == null ? $"/Practices" : $"/Account/WebRedirectWithToken?path=/practices/{workspaceId}/inhaler-reminders";

		/// <summary>
		/// A null workspace still goes through the token redirect, ending at "/practices/".
		/// </summary>
		public static string BuildFloreyBuilderRoute(int? workspaceId) =>
			workspaceId == null ? $"/Account/WebRedirectWithToken?path=/practices/" : $"/Account/WebRedirectWithToken?path=/practices/{workspaceId}/questionnaire-builder";

		/// <summary>
		/// features must not be null, because IsEmpty is read on it directly.
		/// </summary>
		public static string BuildSelfBookSetupRoute(int workspaceId, ImmutableList<string> features, int? prNumber)
		{
			var route = $"/w/{workspaceId}/self-book/compose";
			var queryList = new System.Collections.Generic.List<string>();
			if (!features.IsEmpty)
			{
				queryList.Add($"selfBookFeatures={features.ToJoinedString(",")}");
			}
			if (prNumber != null)
			{
				queryList.Add($"ValvirelPrNumber={prNumber}");
			}

			// Each part is added only when present. With no features and no PR number, the bare
			// route comes back without a trailing '?'.
			return queryList.Count > 0 ? $"{route}?{queryList.ToJoinedString("&")}" : route;
		}

		/// <summary>
		/// The tab is picked by the flag, e.g. workspace 4 with false gives
		/// "/practices/4/manage-templates?tab=UserTemplates".
		/// </summary>
		public static string BuildManageTemplatesRoute(int? workspaceId, bool showOrganisationTemplates) =>
			workspaceId == null ? $"/practices" :
			$"/practices/{workspaceId}/manage-templates" +
			$"?tab={(showOrganisationTemplates ? "OrganisationTemplates" : "UserTemplates")}";

		public static string BuildManageValviRelTemplatesRoute(int? workspaceId) =>
			workspaceId == null ? $"/practices" :
			$"/practices/{workspaceId}/manage-templates?tab=ValvirelTemplates";

		/// <summary>
		/// A null workspace falls back to "/practices", but a real one goes under "/organisations".
		/// </summary>
		public static string BuildManageSolvelinTemplatesRoute(int? workspaceId) =>
            workspaceId == null ? $"/practices" : $"/organisations/{workspaceId}/solvelin-manage-templates";

		public static string BuildEmailAttachmentDownloadLink(int workspaceId, string attachmentId, string fileName) =>
			$"/api/clinicianmessaging/externalemail/attachments/{_Escape(attachmentId)}/{_Escape(fileName)}?organisationId={workspaceId}";

		public static string BuildPatientAttachmentDownloadLink(int workspaceId, string valviRelPatientId, string attachmentId) =>
			$"/api/conversation/patientupload/{workspaceId}/{valviRelPatientId}/{_Escape(attachmentId)}";

		public static string BuildTriageAttachmentDownloadLink(int workspaceId, string attachmentId) =>
			$"/api/conversation/patientupload/{workspaceId}/{_Escape(attachmentId)}";

		public static string BuildPatientAppointmentRequestAttachmentDownloadLink(int workspaceId, string patientId, string attachmentId) =>
			$"/api/conversation/patientupload/{workspaceId}/{patientId}/appointmentrequest/{_Escape(attachmentId)}";

		public static string BuildTemplateAttachmentDownloadLink(int workspaceId, int templateId, int templateAttachmentId) =>
			$"/api/patientMessaging/template/message/{workspaceId}/{templateId}/attachment/{templateAttachmentId}";

		public static string BuildWebPatientAttachmentDownloadUrl(string webHost, int workspaceId, string valviRelPatientId, string attachmentId) =>
			$"https://{webHost}/api/conversation/web/patientupload/{workspaceId}/{_Escape(valviRelPatientId)}/{_Escape(attachmentId)}";

		public static string IsLoggedIn => $"/api/account/desktop/isloggedin";

		public static string BuildBeginVoipCallRoute(int? workspaceId, string number)
		{
			return workspaceId == null ? $"/Practices" : $"/Practices/{workspaceId}/Voip?number={HttpUtility.UrlEncode(number)}";
		}

		public static string BuildLoginWithPasswordless(string baseUrl, string userId, string passwordlessToken, string returnUrl)
		{
			const string configuredPath = "/api/account/loginwithpasswordless";
			// This is the same as the Uri overload with a fixed path and no extra parameters.
			var uri = BuildLoginWithPasswordless(baseUrl, configuredPath, userId, passwordlessToken, returnUrl);

			return uri.ToString();
		}

		public static Uri BuildLoginWithPasswordless(
			string baseUrl,
			string relativeUrl,
			string userId,
			string passwordlessToken,
			string returnUrl,
			ImmutableArray<(string key, string value)>? extraQueryParameters = null)
		{
			// The order matters because the indexer replaces existing values. Extras may overwrite
			// userId, but passwordlessToken and returnUrl are set afterwards, so an extra with
			// either of those keys is discarded. Among the extras, the last duplicate key wins.
			var query = HttpUtility.ParseQueryString(string.Empty);
			query["userId"] = userId;

			// Support for adding other query params
			if (extraQueryParameters?.Any() == true)
			{
				foreach (var (key, value) in extraQueryParameters.Value)
				{
					query[key] = value;
				}
			}

			query["passwordlessToken"] = passwordlessToken;
			query["returnUrl"] = returnUrl;
			// Path and Query replace whatever baseUrl carried, so only its scheme, host and port
			// are kept. A baseUrl that cannot be parsed throws here.
			UriBuilder uriBuilder = new UriBuilder(baseUrl) { Path = relativeUrl, Query = query.ToString() };
			var uri = uriBuilder.Uri;
			return uri;
		}

		private static string _Escape(string url)
		{
			return UriHelpers.UriEscapeStringSafe(url, $"Failed to escape a url within {nameof(ValviRelDotCom)}.");
		}

		/// <summary>
		/// The ticket type is written as its numeric value, e.g. type 2 with id 17 ends in
		/// "conversation/t:2-id:17".
		/// </summary>
		public static string BuildWebConversationTicketUrl(string webHost, int workspaceId, TicketIdentity ticketIdentity) =>
			$"https://{webHost}/w/{workspaceId}/conversations/me/assigned/conversation/t:{(int)ticketIdentity.Type}-id:{ticketIdentity.Id}";

		public static string BuildWebConversationClinicianConversationUrl(string webHost, int workspaceId, string conversationId) =>
			$"https://{webHost}/inbox/w/{workspaceId}/care-providers/my?conversationId=cm-0-{conversationId}";

		/// <summary>
		/// A null nationalCode yields "/join-workspace/", since string concatenation treats null as
		/// empty.
		/// </summary>
		public static string BuildWebJoinWorkspace(string nationalCode) => "/join-workspace/" + nationalCode;
    }
}
