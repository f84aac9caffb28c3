/*
 * Immutable row model for an action result: the success flag picks both the icon path and the text
 * brush, a green checkmark or a red delete icon.
 */
using System.Windows.Media;

namespace valviRel.UI.Shared
{
	public class ActionSummaryViewModel : ViewModelBase
	{
		public ActionSummaryViewModel(bool success, string summary)
		{
			Summary = summary;
			Image = success ? "../Resources/Checkmark-26.png" : "../Resources/Delete Filled-50.png";
			TextBrush = success ? BrushesHelper.Green.Intensity130 : BrushesHelper.Red.Intensity100;
		}

		public string Summary { get; }

		public string Image { get; }

		public Brush TextBrush { get; }
	}
}
