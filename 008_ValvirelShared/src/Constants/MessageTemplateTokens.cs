/*
 * Builds placeholder strings by wrapping upper-case labels in the five-asterisk FieldToken.
 */
namespace valviRel.Shared.Constants
{
	public static class MessageTemplateTokens
	{
		public const string FieldToken = "*****";
		/// <summary>
		/// Gives "*****TODAYS DATE*****" with no inner spaces, whereas the other placeholders pad
		/// the label with a space on each side.
		/// </summary>
		public static readonly string TodaysDate = $"{FieldToken}TODAYS DATE{FieldToken}";
		public static readonly string InsertLink = $"{FieldToken} COPY & PASTE URL HERE {FieldToken}";
		public static readonly string InsertClinic = $"{FieldToken} INSERT NAME {FieldToken}";
		public static readonly string InsertContactDetails = $"{FieldToken} INSERT CONTACT DETAILS {FieldToken}";
	}
}
