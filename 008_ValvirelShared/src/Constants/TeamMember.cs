/*
 * Decides whether an email address belongs to the team by lower-casing it and checking for a fixed
 * domain suffix.
 */
using System.Diagnostics.CodeAnalysis;

namespace valviRel.Shared.Constants
{
	public static class TeamMember
	{
		public const string AtValvirelDotCom = "@carecomms.example";
		public const string ValvirelDotComDomain = "carecomms.example";

		/// <summary>
		/// Null or empty returns false; lower-casing first lets an upper-case domain match, but any
		/// text after the domain does not.
		/// </summary>
		public static bool IsValvirelTeamMemberFromEmail(string email) =>
			!string.IsNullOrEmpty(email) && _IsTeamMemberAccount(email.ToLower());

		private static bool _IsTeamMemberAccount([SuppressMessage("ReSharper", "SA1313")] string email) =>
			email.EndsWith(AtValvirelDotCom);
	}
}
