/*
 * Describes a tooltip: content and title text, an optional principal system title and image type,
 * plus link text and link targets.
 */
namespace Valvirel.Desktop.PublicDto
{
	public class ToolTip
	{
		public string Content { get; set; }
		public PrincipalSystemTitle? PrincipalSystemTitle { get; set; }
		public string TitleText { get; set; }
		public string Link { get; set; }
		public string ValviRelDotComRoute { get; set; }
		public string LinkText { get; set; }
		public ToolTipImageType? ImageType { get; set; }
	}
}
