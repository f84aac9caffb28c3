/*
 * Provides a design-time tag item built from fixed sample values, so a designer preview can show
 * one populated tag.
 */
using valviRel.Desktop.Shared.DesignerMocks;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Constants;
using valviRel.Shared.Interfaces;
using valviRel.UI.Chain.Styles;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;

namespace valviRel.UI.DesignerViewModels
{
    public class TagItemMockViewModel : TagItem
    {
        /// <summary>
        /// Always true, so the ternary in the constructor always passes the image path and never
        /// null.
        /// </summary>
        private static bool _showIcon => true;

        public TagItemMockViewModel() : base(
            TagIdentity.Mock(1),
            BrushesHelper.GreyScale.Metal, BrushesHelper.GreyScale.White,
            "Test Name", "hello@now.example", "The Office",
            _showIcon ? "../Resources/multiple-users-silhouette.png" : null,
            IconKind.People, 
            UserStatusType.Online, false, false)
        {
        }
    }
}
