/*
 * Implements IButtonBarViewModel as a visible bar of four items, Open, Done, Sent and Scheduled,
 * each created with null as its second argument. SelectedIndex starts at 0, and SelectionChanged
 * is null.
 */
using System.Collections.Immutable;
using valviRel.UI.PatientThread;

namespace valviRel.UI.DesignerViewModels
{
    public class ButtonBarMockViewModel : IButtonBarViewModel
    {
        public bool IsVisible { get; set; } = true;
        public int SelectedIndex { get; set; }
        public ImmutableArray<ButtonBarItem> Items { get; } = _CreateItems();
        public RelayCommand<ButtonBarItem> SelectionChanged { get; }

        static ImmutableArray<ButtonBarItem> _CreateItems()
        {
            return ImmutableArray.Create(new ButtonBarItem("Open", null), new ButtonBarItem("Done", null), new ButtonBarItem("Sent", null), new ButtonBarItem("Scheduled", null));
        }
    }
}
