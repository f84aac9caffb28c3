namespace valviRel.UI.Shared.Components.Forms
{
    /// <summary>
    /// The form text box: a bordered text field with an optional icon, bound to an
    /// ITextBoxViewModel. TextBoxControl is the inner WPF text box.
    /// </summary>
    public partial class TextBox
    {
        public TextBox()
        {
            InitializeComponent();
        }
    }
}
