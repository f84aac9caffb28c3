/*
 * Gives the designer a ContentCommandDisplayViewModel built from one fixed Success display. Its
 * description has two term lists that share Search1 and otherwise differ, so both matching and
 * differing terms appear.
 */
using System.Collections.Immutable;
using Valvirel.Desktop.PublicDto;
using valviRel.UI.ReceptionStreamManagement;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.DesignerViewModels
{
    public class ContentCommandDisplayMockViewModel : ContentCommandDisplayViewModel
    {
        public ContentCommandDisplayMockViewModel() : base(_CreateDto())
        {
        }

        private static ContentCommandDisplay _CreateDto()
        {
            return new(default(ContentCommandData), ContentResultType.Success, "Mystery failure",
                new ContentCommandDescription("Update Search Terms",
                    new[] {"Search1", "Search2", "Search3"}.ToImmutableArray(),
                    new[] {"Search1", "Search6"}.ToImmutableArray()));
        }
    }
}
