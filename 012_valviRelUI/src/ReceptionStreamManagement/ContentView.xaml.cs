/*
 * Code-behind for the content view. Once the view is loaded, it subscribes to the view model's
 * focus stream and scrolls the list item whose Key matches the focused item into view. It also
 * watches every mouse press in the view to open or close the create-reason section. Clicks inside
 * that section are ignored, which lets the user work in it without closing it.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using valviRel.UI.Shared;

namespace valviRel.UI.ReceptionStreamManagement
{
    public partial class ContentView : UserControl
    {
        public ContentView()
        {
            InitializeComponent();

            // The subscription is made on Loaded, so the DataContext and the ItemList items exist
            // when the first focus value arrives.
            Loaded += (sender, args) =>
            {
                this.WithDataContextOf<ReceptionStreamManagementViewModel>(
                    model =>
                    {
                        model.GetObservableFocus()
                            .Subscribe(
                                focus =>
                                {
                                    // A null focus means nothing is focused, so no scrolling
                                    // happens.
                                    if (focus == null)
                                    {
                                        return;
                                    }
                                    
                                    // The items are paired with their indexes so that the match
                                    // can later be turned into its list container by position.
                                    var maybeResult = ItemList
                                        .Items
                                        .OfType<ReceptionStreamListItem>()
                                        .SelectWithIndexes()
                                        .FirstOrDefault(x => x.Item.Key == focus.Key);

                                    // A focus whose Key matches no item in the list is ignored.
                                    if (maybeResult == null)
                                    {
                                        return;
                                    }

                                    (ItemList.ItemContainerGenerator.ContainerFromIndex(maybeResult.Index) as ListBoxItem)?.BringIntoView();
                                });
                    });
            };

            // PreviewMouseDown tunnels from the root, so this handler sees every press in the view
            // before the clicked child handles it.
            PreviewMouseDown += (sender, args) =>
            {
                if (!CreateReasonSection.IsMouseOver)
                {
                    this.WithDataContextOf<ReceptionStreamManagementViewModel>(
                        model =>
                        {
                            // If the create button is visible, the section is open
                            // and the click hides it.
                            if (model.CreateButton.Visible)
                            {
                                model.SetCreateSectionVisibility(false);
                            }
                            else
                            {
                                // When the create section is closed, only a press over the
                                // create-reason button opens it. Presses anywhere else are
                                // ignored.
                                if (CreateReasonButton.IsMouseOver)
                                {
                                    model.SetCreateSectionVisibility(true);
                                }
                            }
                        });
                }
            };
        }
    }
}
