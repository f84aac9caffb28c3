/*
 * Main repair and uninstall window. Each click logs a message, then invokes an action supplied by
 * App. Repair, Install Development Environment and Install Demo Environment all call the repair
 * action and differ only in the UrlEnvironment they pass; Uninstall and Exit call their own
 * actions. A production build shows only the Repair button, and any other build shows the internal
 * install section in its place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace valviRel.Launcher
{
    public partial class UserLaunchedWindow : Window
    {
        private readonly Action<UrlEnvironment> _onRepair;
        private readonly Action _onUninstall;
        private readonly Action _onExit;
        
        public UserLaunchedWindow(bool isProductionBuild,
                                  Action<UrlEnvironment> onRepair, 
                                  Action onUninstall,
                                  Action onExit)
        {
            // Collapsed rather than Hidden, so the hidden element takes no layout space.
            Visibility ToVisibility(bool show) => show ? Visibility.Visible : Visibility.Collapsed;
            
            InitializeComponent();
            RepairButton.Visibility = ToVisibility(isProductionBuild);
            InternalInstallSection.Visibility = ToVisibility(!isProductionBuild);
            _onRepair = onRepair;
            _onUninstall = onUninstall;
            _onExit = onExit;
        }

        /// <summary>
        /// Builds a new array on each access. App disables all of these buttons while work runs and
        /// re-enables them afterwards.
        /// </summary>
        public Button[] AllButtons => new[] { RepairButton, InstallDevEnvButton, InstallDemoButton, UninstallButton, ExitButton };

        private void RepairButton_OnClick(object sender, RoutedEventArgs e)
        {
            _LogInformationServer("User Clicked Repair Button");
            _onRepair.Invoke(UrlEnvironment.Default);
        }

        private void InstallDevEnvButton_OnClick(object sender, RoutedEventArgs e)
        {
            _LogInformationServer("User Clicked Install Development Environment Button");
            _onRepair.Invoke(UrlEnvironment.Development);
        }
        

        private void InstallDemoButton_OnClick(object sender, RoutedEventArgs e)
        {
            _LogInformationServer("User Clicked Install Demo Environment Button");
            _onRepair.Invoke(UrlEnvironment.Demo);
        }
        

        private void UninstallButton_OnClick(object sender, RoutedEventArgs e)
        {
            _LogInformationServer("User Clicked UnInstall Button");
            _onUninstall.Invoke();
        }

        private void ExitButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Waits for the log because the exit action closes the window, which shuts the
            // application down; a pending thread-pool task would not outlive the process.
            _LogInformationServer("User Clicked Exit Button", true);
            _onExit.Invoke();
        }

        /// <summary>
        /// Sends the log on a thread-pool task so the click handler returns at once. When wait is
        /// true, it blocks until the log call finishes.
        /// </summary>
        private static void _LogInformationServer(string log, bool wait = false)
        {
            var task = Task.Run(() => Program.LogInformationServer(log));
            if (wait)
            {
                task.Wait();
            }
            
        }
    }
}
