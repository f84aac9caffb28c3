/*
 * Fixed set of four toast colour schemes built once at type initialisation; because the
 * constructor is private, Info, Warning, Success and Error are the only instances, and callers
 * share them.
 */
using System.Windows.Media;

namespace valviRel.UI.Shared
{
	public sealed class ToastTheme
	{
		private ToastTheme(SolidColorBrush headingTextColour, SolidColorBrush backgroundColour, ImageSource icon, SolidColorBrush borderColour, SolidColorBrush messageTextColour)
		{
			HeadingTextColour = headingTextColour;
			BackgroundColour = backgroundColour;
			Icon = icon;
			BorderColour = borderColour;
			MessageTextColour = messageTextColour;
		}

		public SolidColorBrush HeadingTextColour { get; }

		public SolidColorBrush MessageTextColour { get; }

		public SolidColorBrush BackgroundColour { get; }

		public SolidColorBrush BorderColour { get; }

		public ImageSource Icon { get; }

		/// <summary>
		/// All four share Night heading text and Zinc message text and differ in background
		/// (intensity 10), border (intensity 25) and icon; Info uses a line icon in Night, while
		/// the others use a filled icon in their intensity-100 colour, Warning taking orange over a
		/// yellow background.
		/// </summary>
		public static ToastTheme Info { get; } = new ToastTheme(
			BrushesHelper.GreyScale.Night,
			BrushesHelper.Blue.Intensity10,
			SvgIconsHelper.GetIcon("Line.Info", BrushesHelper.GreyScale.Night),
			BrushesHelper.Blue.Intensity25,
			BrushesHelper.GreyScale.Zinc);

		public static ToastTheme Warning { get; } = new ToastTheme(
			BrushesHelper.GreyScale.Night,
			BrushesHelper.Yellow.Intensity10,
			SvgIconsHelper.GetIcon("Fill.Warning", BrushesHelper.Orange.Intensity100),
			BrushesHelper.Yellow.Intensity25,
			BrushesHelper.GreyScale.Zinc);

		public static ToastTheme Success { get; } = new ToastTheme(
			BrushesHelper.GreyScale.Night,
			BrushesHelper.Green.Intensity10,
			SvgIconsHelper.GetIcon("Fill.Success", BrushesHelper.Green.Intensity100),
			BrushesHelper.Green.Intensity25,
			BrushesHelper.GreyScale.Zinc);

		public static ToastTheme Error { get; } = new ToastTheme(
			BrushesHelper.GreyScale.Night,
			BrushesHelper.Red.Intensity10,
			SvgIconsHelper.GetIcon("Fill.Error", BrushesHelper.Red.Intensity100),
			BrushesHelper.Red.Intensity25,
			BrushesHelper.GreyScale.Zinc);
	}
}
