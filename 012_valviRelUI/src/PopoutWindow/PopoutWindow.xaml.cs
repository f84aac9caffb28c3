/*
 * Shows a popout window placed at coordinates taken from a WindowHelper and draggable with the
 * left mouse button. Also holds a thin window manager whose calls ignore null windows.
 */
using System.Windows;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using MahApps.Metro.Controls;
using Serilog.Events;

namespace valviRel.UI.PopoutWindow
{
    public partial class PopoutWindow
    {
        public PopoutWindow()
        {
            InitializeComponent();
            // Manual placement lets the Top and Left set in SetDimensions take effect instead of a
            // system-chosen position.
            WindowStartupLocation = WindowStartupLocation.Manual;
        }

        public void SetDimensions(WindowHelper windowHelper)
        {
            Top = windowHelper.WindowTop;
            Left = windowHelper.WindowLeft;
            Height = windowHelper.WindowHeight;
            Width = windowHelper.WindowWidth;
        }

        private void PopoutWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Focus moves to the grid first; only a left press then starts a drag, with DragMove
            // run through PerformSafe.Action at Fatal log level.
            Grid.Focus();
            if (e.ChangedButton == MouseButton.Left)
            {
                PerformSafe.Action(DragMove, $"Drag move error: PopoutWindow PopoutWindow_OnMouseDown", LogEventLevel.Fatal);
            }
        }
    }

    public class WindowManager : IWindowManager
    {
        public void Show(MetroWindow window)
        {
            window?.Show();
        }

        public void Close(MetroWindow window)
        {
            window?.Close();
        }

        public void Hide(MetroWindow window)
        {
            window?.Hide();
        }

        public void Activate(MetroWindow window)
        {
            window?.Activate();
        }
    }
}
