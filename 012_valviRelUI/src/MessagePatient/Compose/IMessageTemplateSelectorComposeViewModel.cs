using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;
using System;
using System.Collections.Immutable;

namespace valviRel.UI.MessagePatient.Compose
{
    /// <summary>
    /// Template search box with filters, preview and create actions.
    /// </summary>
    public interface IMessageTemplateSelectorComposeViewModel : IAutoCompleteTextBoxViewModel<MessageTemplateComposeItemViewModel>
    {

        /// <summary>
        /// One button per template filter.
        /// </summary>
        ImmutableArray<ButtonBrushDrawingImageViewModel> FilterButtons
        {
            get;
        }

        ButtonDrawingImageViewModel RemoveTemplateButton
        {
            get;
        }

        /// <summary>
        /// Updates <see cref="IAutoCompleteTextBoxViewModel.SearchText"/> property.
        /// Preferred over updating it directly for unit testing.
        /// </summary>
        void SelectItemMatching(Func<MessageTemplate, bool> fnIsMatch);

        // Yeah everything else is in AutoCompleteTextBox but leave it
        void Dispose();

        ButtonDrawingImageViewModel CloseBrowserButton { get; }

        ButtonDrawingImageViewModel CreateTemplateButton { get; }

        /// <summary>
        /// Async, so the view can wait for template creation.
        /// </summary>
        AsyncRelayCommand CreateTemplateCommand { get; }

        ButtonViewModel SelectTemplateButton { get; }

        ButtonViewModel UpgradeToPlusButton { get; }

        /// <summary>
        /// Only when true is UpgradeToPlusButton shown.
        /// </summary>
        bool ShowUpgradeToPlusButton { get; }
        /// <summary>
        /// Preview of the highlighted template.
        /// </summary>
        IMessageTemplateBrowserPreviewViewModel TemplatePreview { get; }
        ButtonDrawingImageViewModel FloreySupportUrlButton { get; }
        /// <summary>
        /// Opens the popup without the browser.
        /// </summary>
        bool IsPopupOpenWithoutBrowser { get; set; }
    }
}
