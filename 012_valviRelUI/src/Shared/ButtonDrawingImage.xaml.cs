using System.Windows;
using System.Windows.Controls;

namespace valviRel.UI.Shared
{
    /// <summary>
    /// A button with a drawn icon and a caption, both taken from its ButtonDrawingImageViewModel.
    /// </summary>
    public partial class ButtonDrawingImage : UserControl
    {
        public static readonly DependencyProperty ViewModelDataProperty = DependencyProperty.Register(
            nameof(ViewModelData), typeof(ButtonDrawingImageViewModel), typeof(ButtonDrawingImage));

        public ButtonDrawingImage()
        {
            InitializeComponent();
        }

        public ButtonDrawingImageViewModel ViewModelData
        {
            get => (ButtonDrawingImageViewModel)GetValue(ViewModelDataProperty);
            set => SetValue(ViewModelDataProperty, value);
        }
    }
}
