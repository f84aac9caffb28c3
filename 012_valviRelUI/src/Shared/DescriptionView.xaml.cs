/*
 * Code-behind that only loads the DescriptionView markup.
 */
using System.Windows.Controls;

namespace valviRel.UI.Shared
{
	public partial class DescriptionView : UserControl
	{
		public DescriptionView()
		{
			InitializeComponent();
		}
	}
}
