/*
 * Holds the code-behind for the about view, which routes hyperlink clicks to an external opener,
 * and an immutable record pairing a dependency's name, license and link for display.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;

namespace valviRel.UI.About
{
    public partial class AboutView : UserControl
    {
        /// <summary>
        /// One opener instance is built at type load and shared by every AboutView instance.
        /// </summary>
        private static readonly IUriOpenerService _uriOpenerService = new UriOpenerService(new SystemCalls(), new ApiConstants(), new DefaultBrowserHelper());

        public AboutView()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The absolute form is passed so the opener always receives a full URI. Marking the
            // event handled stops it from routing further.
            _uriOpenerService.Open(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }

    public class DependencyViewModel
    {
        public DependencyViewModel(string name, string license, string link)
        {
            Name = name;
            License = license;
            Link = link;
        }

        public string Name { get; }

        public string License { get; }

        public string Link { get; }
    }
}
