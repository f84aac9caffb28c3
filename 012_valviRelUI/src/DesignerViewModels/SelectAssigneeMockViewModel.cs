/*
 * Supplies a fixed assignee selector. It has a set description, icon kind, brushes and icon path,
 * and a search box seeded with one user tag. CollectionView is never assigned, and the click and
 * dispose methods do nothing.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using System.Windows.Media;
using valviRel.UI.Shared;

namespace valviRel.UI.DesignerViewModels
{
	public class SelectAssigneeMockViewModel : ISelectAssigneeViewModel
	{
		public string SelectedItemDescription { get; } = "Dr Devy McDevlin (Room 6)";
		public IconKind? SelectedItemComposeIcon { get; } = IconKind.Building;
		public Brush SelectedItemBorderBrush { get; } = BrushesHelper.AccentColourBrush;
		public Brush SelectedItemDotBrush { get; } = BrushesHelper.AccentColourBrush;
		public string SelectedItemIcon { get; } = @"../Resources/Empty-64.png";
		public bool SelectedItemIconVisible { get; }
		/// <summary>
		/// SelectedItemIconVisible is never set, so it stays false and this reads true. The ellipse
		/// shows instead of the icon.
		/// </summary>
		public bool SelectedItemEllipseVisible => !SelectedItemIconVisible;
		public bool IsSearchBoxVisible { get; set; } = true;
		public Brush BackgroundBrush { get; } = BrushesHelper.GreyScale.White;
		public Brush BorderBrush { get; } = BrushesHelper.GreyScale.Metal;
		/// <summary>
		/// The search box holds one user tag that carries only a name.
		/// </summary>
		public IAutoCompleteTextBoxViewModel<TagItem> SearchBox { get; } = new AutoCompleteTextBoxMockViewModel<TagItem>(
			ImmutableArray.Create(TagItem.ForMock(TagItemType.User, null, null, "name", null)));
		public ICollectionView CollectionView { get; }
		public void OnSelectedItemClicked() { }
		public void Dispose() { }
	}
}
