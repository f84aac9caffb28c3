/*
 * Implements the template selector interface with fixed values and empty methods, so a view bound
 * to that interface can render without any services behind it. No state is shared and no call
 * order matters: every method body is empty or returns a constant, and nothing raises
 * PropertyChanged. Bindings therefore see only the values present when they first read.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;
using valviRel.Desktop.Shared.EventsTracking;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicalCodes;
using valviRel.UI.Commands;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared.Extensions;

namespace valviRel.UI.DesignerViewModels
{
    public class MessageTemplateSelectorComposeMockViewModel : IMessageTemplateSelectorComposeViewModel
    {
        /// <summary>
        /// The get-only properties with no initializer, here and below, are never assigned, so they
        /// keep their default value; reference types such as the buttons, commands and preview read
        /// as null.
        /// </summary>
        public ImmutableArray<ButtonBrushDrawingImageViewModel> FilterButtons { get; }
        public ImageSource? ComposeSearchIcon { get; set; }
        public ButtonDrawingImageViewModel RemoveTemplateButton { get; }
        public ButtonDrawingImageViewModel CloseBrowserButton { get; }
        public ButtonDrawingImageViewModel CreateTemplateButton { get; }
        public AsyncRelayCommand CreateTemplateCommand { get; }
        public ButtonViewModel SelectTemplateButton { get; }
        public MessageTemplateComposeItemViewModel? SelectedItem { get; set; }
        public ImmutableArray<MessageTemplateComposeItemViewModel> PossibleItems { get; }
        public ImmutableArray<MessageTemplateComposeItemViewModel> FixedItems { get; }
        public string Text { get; set; }

        public string Watermark => "Text watermark";

        /// <summary>
        /// Creates a new FocusManager on every read rather than keeping one.
        /// </summary>
        public FocusManager FocusManager => new FocusManager();

        public bool IsPopupOpen { get; set; }
        public double PopupWidth { get; set; }
        public double PopupMaxHeight { get; set; }
        public double PopupMinWidth { get; set; }

        public RelayCommand EnterCommand { get; }
        public RelayCommand DeleteCommand { get; }
        public RelayCommand MoveUpCommand { get; }
        public RelayCommand MoveDownCommand { get; }

        public bool ClosePopupOnEnter => false;

        public bool ShowClear => true;

        public ButtonViewModel UpgradeToPlusButton { get; }

        public bool ShowUpgradeToPlusButton { get; }

        public IMessageTemplateBrowserPreviewViewModel TemplatePreview { get; }

        /// <summary>
        /// Declared to satisfy the interface; no member here invokes it, so changing a settable
        /// property does not notify the view.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        public void ClosePopup()
        {
        }

        /// <summary>
        /// Reports success without removing anything; FixedItems and PossibleItems stay as they
        /// were.
        /// </summary>
        public bool DeleteItem()
        {
            return true;
        }

        public void OnItemMouseDown(string description)
        {
        }

        public void OnSearchBoxKeyDown(Key key, ModifierKeys modifierKeys)
        {
        }

        public void OnSearchBoxMouseDown()
        {
        }

        public void OpenPopupAndSetText(string text)
        {
        }

        public void RefreshSearch()
        {
        }

        public void TriggerTextChange()
        {
        }

        public bool IsPopupOpenWithoutBrowser { get; set; }
        public ButtonDrawingImageViewModel FloreySupportUrlButton { get; }

        /// <summary>
        /// Ignores the predicate, so SelectedItem is left unchanged.
        /// </summary>
        public void SelectItemMatching(Func<MessageTemplate, bool> fnIsMatch)
        {
        }

        public void Dispose()
        {
        }
    }
}
