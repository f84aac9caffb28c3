/*
 * Holds the five-asterisk field marker, the same value as MessageTemplateTokens.FieldToken.
 */
namespace valviRel.Shared.Constants
{
	public class EmailTemplateTokens
	{
		public const string FieldToken = "*****";
	}
}
