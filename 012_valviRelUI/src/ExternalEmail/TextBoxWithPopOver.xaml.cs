/*
 * Code-behind for the TextBoxWithPopOver user control; its constructor only loads the XAML content
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace valviRel.UI.ExternalEmail
{
    /// <summary>
    /// Interaction logic for TextBoxWithPopOver.xaml
    /// </summary>
    public partial class TextBoxWithPopOver : UserControl
    {
        public TextBoxWithPopOver()
        {
            InitializeComponent();
        }
    }
}
