/*
 * Instantiates the real tagging view model with no sections, a no-op change callback and a lookup
 * that returns no tags, then opens its popup.
 */
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using valviRel.UI.Shared;

namespace valviRel.UI.DesignerViewModels
{
	public class TaggingMockViewModel : TaggingViewModel
	{
		public TaggingMockViewModel() : base(ImmutableArray<ISection>.Empty, true, true, Actions.Empty<StateChangeSource>, s => ImmutableArray<TagItem>.Empty)
		{
			IsPopupOpen = true;
		}
	}
}
