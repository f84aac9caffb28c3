/*
 * Gathers limits, fixed text and patterns for external email: size and count caps, length limits,
 * literal strings with regex twins, NHS number patterns and an allowed attachment extension list.
 */
namespace valviRel.Shared.Constants
{
	public static class ExternalEmailConstants
	{
		/// <summary>
		/// 20971520 is 20 × 1024 × 1024, so the limit is 20 MiB, not 20,000,000 bytes.
		/// </summary>
		public const int MaximumAttachmentFileSizeBytes = 20971520; // 20mb
		public const int MaximumAttachmentCount = 20;
		public const int MessageMaxLength = 16384;
		public const int TemplateTitleMaxLength = 50;
		public const int TemplateContentMaxLength = 16384;
		/// <summary>
		/// This is the PleaseReply sentence with its final period escaped, so it matches only a
		/// literal dot; keep the two in step.
		/// </summary>
		public const string PleaseReplyRegexPattern = @"Please reply to this email address without changing the subject line so it can be saved correctly in the GP record\.";
		public const string PleaseReply = @"Please reply to this email address without changing the subject line so it can be saved correctly in the GP record.";
		public const string EmailFooter = "This message was sent securely using Valvirel\nValvirel creates communication tools for all areas of the healthcare system\n\nNeed more information about a patient? Find out how to view their GP record, contact the patient themselves or their GP practice by clicking here: web.carecomms.example\nLearn more: carecomms.example/who-we-support/secondary-care\nEmail conversation details - please do not delete this when replying to the email. Caseref:";
		public const string OutsideNhsMailMessage = "This message originated from outside of NHSmail. Please do not click links or open attachments unless you recognise the sender and know the content is safe.";

		public const string OutsideNhsMailMessageRegexPattern =
			@"This message originated from outside of NHSmail\. Please do not click links or open attachments unless you recognise the sender and know the content is safe\.";

		/// <summary>
		/// Both .* are greedy and stop at line ends, so the match runs to the last "]" on that
		/// line.
		/// </summary>
		public const string DontOftenMessageRegexPattern = @"\[You don't often get email from.* Learn why this is important at.*\]";
		/// <summary>
		/// U+00A0 is the non-breaking space.
		/// </summary>
		public const string NhsNumberDelimiter = "\u00A0";
		/// <summary>
		/// Matches three, three and four digits split by whitespace or a hyphen, such as "123 456
		/// 7890" or "123-456 7890".
		/// </summary>
		public const string NhsNumberPattern = @"\d{3}[\s-]\d{3}[\s-]\d{4}";
		/// <summary>
		/// Ten unseparated digits with no anchors, so it also matches inside a longer run of
		/// digits.
		/// </summary>
		public const string AlternativeNhsNumberPattern = @"\d{10}";
		/// <summary>
		/// Entries are lower case with no leading dot, unlike the dotted lists in
		/// MessagePatientDocumentAttachConstants.
		/// </summary>
		public static readonly string[] AllowedAttachmentExtensions =
			new[]
			{
				"rtf", "pdf", "tif", "doc", "jpg", "docx", "ket", "png", "jpeg", "tiff", "html", "cdax", "xxx", "txt", "msg", "jfif", "xlsx",
				"dm10", "htm", "odt", "oxps", "xls", "mov", "mp4", "eml", "bmp"
			};
	}
}
