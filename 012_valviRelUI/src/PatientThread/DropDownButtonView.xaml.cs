/*
 * Code-behind for a split drop-down button. A press on the left part of the control runs the bound
 * view model's main command and collapses the drop-down. A press on the rightmost fifth is left
 * unhandled, so the drop-down button handles it itself.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace valviRel.UI.PatientThread
{
    public partial class DropDownButtonView : UserControl
    {
        public DropDownButtonView()
        {
            InitializeComponent();
        }
        
        private void DropDownButton_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            _WithDataContext(m =>
            {
                // The position is a fraction of the width. On a 200-pixel control, X=150 gives
                // .75, which is below .8, so the main command runs; X=170 gives .85, and the press
                // passes through.
                if (Mouse.GetPosition(this).X / ActualWidth < .8)
                {
                    DropDownButton.IsExpanded = false;
                    m.Command.Execute(null);
                    // Marking the tunnelling press as handled keeps it from reaching the drop-down
                    // button, so the list does not open as well.
                    e.Handled = true;
                }
            });
        }
        
        private void _WithDataContext(Action<DropDownButtonViewModel> action)
        {
            this.WithDataContextOf(action);
        }
    }
    
}
