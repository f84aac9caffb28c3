/*
 * Window for the .NET upgrade case: it removes the close button, logs the installed .NET version
 * and release when it opens, and passes Continue clicks to the supplied action.
 */
using System;
using System.Windows;
using valviRel.ServiceLayer.Services;

namespace valviRel.Launcher
{
    public partial class DotNetWindow : Window
    {
        private readonly Action _onContinue;
        
        public DotNetWindow(Action onContinue)
        {
            _onContinue = onContinue;
            InitializeComponent();
            WindowHelper.RemoveCloseButton(this);

            // If the lookup yields null, the null-conditionals below log null values instead of
            // throwing.
            var config = Program.PerformSafeNoLog(NetFrameworkVersionHelper.GetNetFrameworkReleaseAndVersion);
            Program.LogInformationServer("Opened .Net Upgrade Window. Installed Version: {version} - {release}",
                config?.Version?.ToString(),
                config?.Release);
            
        }

        private void ContinueButton_OnClick(object sender, RoutedEventArgs e)
        {
            _onContinue.Invoke();
        }
    }
}
