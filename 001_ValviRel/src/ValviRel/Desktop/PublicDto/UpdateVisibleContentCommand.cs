/*
 * Shows or hides one entry, reporting NoChange when the entry already has the requested
 * visibility.
 */
namespace Valvirel.Desktop.PublicDto
{
    public class UpdateVisibleContentCommand : ItemContentCommand
    {
        public override ContentCommandType CommandType { get; } = ContentCommandType.UpdateVisible;

        public UpdateVisibleContentCommand(string id, bool isVisible) : base(id)
        {
            IsVisible = isVisible;
        }

        public bool IsVisible { get;  }

        public override ContentCommandProcessResult AdvanceModel(ContentModel model)
        {
            return _PerformOnExisting(model, 
                found =>
                    {
                        // Returning null lets _PerformOnExisting go on to the update; equal values
                        // end with NoChange.
                        if (found.IsVisible != IsVisible)
                            return null;
                        return ContentCommandProcessResult.NoChange(this, model, $@"Visibility is already '{IsVisible}'");
                    },
                (found, entries) => { return entries.Replace(found, found.WithUpdatedVisible(IsVisible)); });
        }

        public override ContentCommandDescription DescribeCommand(ContentModel model)
        {
            ContentEntry foundItem = _FindItem(model);
            string title = foundItem?.Title ?? Id;
            // A missing entry passes null, which _ToText shows as Hidden.
            return _CreateCommandDescription($@"Update visibility for '{title}'", _ToText(foundItem?.IsVisible), _ToText(IsVisible));
        }
        
        
        /// <summary>
        /// Only true maps to Visible; false and null both map to Hidden.
        /// </summary>
        private static string _ToText(bool? isVisible)
        {
            if (isVisible != true)  // Allow for null also
                return "Hidden";
            return "Visible";
        }
    }
}
