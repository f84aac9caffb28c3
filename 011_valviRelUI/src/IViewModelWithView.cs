/*
 * Lets a view model expose its view, a UserControl with a parameterless constructor.
 */
using System.Windows.Controls;

namespace valviRel.UI
{
    public interface IViewModelWithView<out TView>
        where TView : UserControl, new()
    {
        TView View { get; }
    }
}
