/*
 * Content control that shows the View of a DataContext implementing
 * IViewModelWithView<UserControl>, and nothing for any other or null DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace valviRel.UI
{
    public class ViewFromViewModel : ContentControl
    {
        public ViewFromViewModel()
        {
            DataContextChanged += (sender, args) => {
                if (DataContext is IViewModelWithView<UserControl> viewcontrol) {
                    Content = viewcontrol.View;
                } else {
                    Content = null;
                }
            };
        }
    }
}
