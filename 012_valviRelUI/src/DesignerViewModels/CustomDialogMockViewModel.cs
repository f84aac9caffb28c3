/*
 * Hosts a MessageDialogMockViewModel as the dialog content at design time. The three bool flags
 * are never assigned, so each stays false.
 */
using valviRel.UI.Shared.Dialogs;
using Valvirel.Library.Extensions;
using System.Reactive.Linq;

namespace valviRel.UI.DesignerViewModels
{
    public class CustomDialogMockViewModel : ICustomDialogViewModel
    {
        public bool Topmost { get; }
        public bool UseExistingView { get; }
        public bool TransparentBackground { get; }
        public ViewModelBase CurrentViewModel { get; } = new MessageDialogMockViewModel();
    }
}
