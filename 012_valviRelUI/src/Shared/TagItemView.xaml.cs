namespace valviRel.UI.Shared
{
    /// <summary>
    /// Interaction logic for TagItemView.xaml
    /// </summary>
    public partial class TagItemView
    {
        /// <summary>
        /// Holds no logic beyond loading its XAML.
        /// </summary>
        public TagItemView()
        {
            InitializeComponent();
        }
    }
}
