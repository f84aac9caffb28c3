/*
 * Code-behind for the thread summary tiles. Each mouse handler finds the tile's
 * ThreadSummaryViewModel through the sender's DataContext and then does one of three things: runs
 * the tile's change-done command, marks the tile selected, or passes hover state to the model for
 * the Done/Re-Open button. That button is located inside a Grid by the text of its TextBlock, not
 * by name. Mouse wheel input on the list's ScrollViewer scrolls by the raw wheel delta.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using Serilog.Events;

namespace valviRel.UI.PatientThread
{
    public partial class ThreadSummaryListView : UserControl
    {
        public ThreadSummaryListView()
        {
            InitializeComponent();
        }

        private void UIElement_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Early-returns if component isn't Done/Reopen button, to fall back to regular MouseDown event
            var changeDoneElement = _FindChangeDoneButtonElementFromGrid(sender);
            // Setting Handled stops the bubbling MouseDown handler from running the command a
            // second time after this preview handler ran it.
            if (changeDoneElement != null && changeDoneElement.IsMouseOver && _ExecuteChangeDone(sender))
            {
                e.Handled = true;
                return;
            }

            // Any other press on the tile selects it instead.
            var model = _GetModelFromSender(sender);
            model?.MarkSelected(true);
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            _ExecuteChangeDone(sender);
        }
        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _ExecuteChangeDone(sender);
        }

        private void UIElement_OnMouseEnterGrid(object sender, MouseEventArgs e) =>
            _SetDoneButtonVisibility(sender, true);
        private void UIElement_OnMouseLeaveGrid(object sender, MouseEventArgs e) =>
            _SetDoneButtonVisibility(sender, false);

        private void UIElement_OnMouseEnterButton(object sender, MouseEventArgs e) =>
            _SetDoneButtonVisibility(sender, true);
        private void UIElement_OnMouseLeaveButton(object sender, MouseEventArgs e) =>
            _SetDoneButtonVisibility(sender, true);

        private static void _SetDoneButtonVisibility(object sender, bool isContextOverTile)
        {
            // The sender is either the button itself or the tile Grid containing it; with neither,
            // the mouse is treated as not over the button.
            var button = sender as Button ?? _FindChangeDoneButtonElementFromGrid(sender);
            var isMouseOverButton = button?.IsMouseOver ?? false;

            var model = _GetModelFromSender(sender);
            model?.UpdateVisibility(isContextOverTile, isMouseOverButton);
        }

        private static bool _ExecuteChangeDone(object sender)
        {
            var model = _GetModelFromSender(sender);

            var command = model?.ChangeDoneButton?.Command;
            // Returns false when there is no model, button or command, so callers know nothing was
            // executed.
            if (command == null)
                return false;
            
            command.Execute(null);
            return true;
        }

        private static ThreadSummaryViewModel _GetModelFromSender(object sender) =>
            (sender as FrameworkElement)?.DataContext as ThreadSummaryViewModel;


        private static Button _FindChangeDoneButtonElementFromGrid(object sender)
        {
            return PerformSafe.Perform(() =>
            {
                // Only a Grid sender is searched; any other element type yields null.
                if (!(sender is Grid grid))
                    return null;

                return grid.FindChildren<Button>().FirstOrDefault(btn =>
                    btn.FindChildren<TextBlock>().Any(_TextBlockMatchesChangeDoneText));
            }, "Find Change Done Button from code behind");
        }

        private static bool _TextBlockMatchesChangeDoneText(TextBlock block)
        {
            var text = block.Text;
            // Matches by exact displayed text, so a button showing any other wording is not found.
            return Equals("Done", text) || Equals("Re-Open", text);
        }

        /// <summary>
        /// Handle mouse wheel event for ScrollViewer to control how fast lines scroll
        /// </summary>
        private void ScrollViewer_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            PerformSafe.Action(() =>
                    {
                        // One wheel notch upward usually gives Delta +120, so an offset of 300
                        // becomes 180; a downward notch adds 120 instead.
                        ScrollViewer.ScrollToVerticalOffset(
                            ScrollViewer.VerticalOffset - e.Delta);
                    },
                "ThreadSummaryList: Scrolling");
        }
    }
}
