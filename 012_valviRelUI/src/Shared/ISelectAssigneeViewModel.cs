/*
 * Declares an assignee picker: how the selected item is drawn (icon, ellipse, brushes and
 * description), a search box typed as IAutoCompleteTextBoxViewModel<TagItem>, a settable search
 * box visibility and an ICollectionView. It is IDisposable.
 */
using valviRel.UI.Shared;
using Nito.AsyncEx;
using PropertyChanged;
using System;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Media;

namespace valviRel.UI.Shared
{
    public interface ISelectAssigneeViewModel : IDisposable
    {
        IconKind? SelectedItemComposeIcon { get; }
        string SelectedItemIcon { get; }
        bool SelectedItemIconVisible { get; }
        bool SelectedItemEllipseVisible { get; }
        Brush SelectedItemBorderBrush { get; }
        Brush SelectedItemDotBrush { get; }
        string SelectedItemDescription { get; }
        IAutoCompleteTextBoxViewModel<TagItem> SearchBox { get; }

        void OnSelectedItemClicked();
        bool IsSearchBoxVisible { get; set; }
        Brush BackgroundBrush { get; }
        Brush BorderBrush { get; }
        ICollectionView CollectionView { get; }
    }

}
