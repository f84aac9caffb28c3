using System.Windows.Controls;

namespace valviRel.UI.Guide.Vision
{
	/// <summary>
	/// Interaction logic for ActivationAutoRegisterView.xaml
	/// </summary>
	public partial class ActivationAutoRegisterView : UserControl
	{
		/// <summary>
		/// Loads the XAML-defined layout; the view has no code of its own beyond this.
		/// </summary>
		public ActivationAutoRegisterView()
		{
			InitializeComponent();
		}
	}
}
