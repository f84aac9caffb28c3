/*
 * Code-behind for the main window, which hides itself when minimised and leaves the normal and
 * maximised states alone.
 */
using System;
using System.Windows;

namespace valviRel.Updater
{
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        // Hides the main window when it is minimised.
        private void MainWindow_OnStateChanged(object sender, EventArgs e)
        {
            switch (WindowState)
            {
                case WindowState.Minimized:
                    Hide();
                    break;
                case WindowState.Maximized:
                case WindowState.Normal:
                    break; //Do nothing
                default:
                    // Reached only for a value outside the three defined WindowState members, such
                    // as one produced by an invalid cast.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
