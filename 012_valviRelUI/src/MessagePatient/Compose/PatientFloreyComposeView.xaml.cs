/*
 * Code-behind for a compose view that passes its scroll viewer's scroll events to the shared
 * helper, which toggles this view's header and base drop-shadow borders.
 */
using System.Windows;
using System.Windows.Controls;
using Valvirel.Chain.Native.Models;
using valviRel.UI.Controls;

namespace valviRel.UI.MessagePatient.Compose 
{
    public partial class PatientFloreyComposeView
    {
        public PatientFloreyComposeView() => InitializeComponent();

        private void ItemScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            DropShadowComposeHelper.HandleScrollChanged(e, HeaderBorderDropShadow, BaseBorderDropShadow);
        }
    }
}
