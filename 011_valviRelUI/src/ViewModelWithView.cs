using System;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace valviRel.UI;

/// <summary>
/// Lets a view model own one view of type TView. Unit tests can build the view model without
/// creating any WPF control.
/// </summary>
public class ViewModelWithView<TView> : ViewModelBase, IViewModelWithView<TView> where TView : UserControl, new()
{
    /// <summary>
    /// Lazily instantiate View on first access to prevent the need for an active WPF thread for unit tests
    /// which reference a View "somewhere" in the lineage chain
    /// </summary>
    readonly Lazy<TView> _view;

    protected ViewModelWithView()
    {
        _view = new Lazy<TView>(() => new TView());
    }

    /// <summary>
    /// The first read builds the view on the calling thread, so it must be a thread that can create
    /// WPF controls. Later reads return that same instance.
    /// </summary>
    public TView View => _view.Value;
}
