using System;
using System.Collections.Immutable;
using System.Windows.Input;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.MessagePatient.Compose
{
    /// <summary>
    /// Contract for choosing a contact number or address; disposable.
    /// </summary>
    public interface IContactSelectorViewModel : IDisposable
    {
        ImmutableArray<ContactSelectorSection> Sections { get; }
        ContactSelectorItem SelectedItem { get; }
        bool IsExpanded { get; }
        /// <summary>
        /// Set by the view so the popup matches the control width.
        /// </summary>
        double PopupWidth { get; set; }

        /// <summary>
        /// The value the user typed or picked.
        /// </summary>
        string ContactValue { get; set; }
        bool IsLoading { get; }

        string SelectorTooltipText { get; }

        ICommand OnFixedItemClick { get; }

        bool ShowBadgeOnDropdown { get; }

        bool ShowBadgeOnSolvelinEntryPoint { get; }

        ICommand ChangeIsExpandedCommand { get; }
    }

    /// <summary>
    /// One selector row; the Is flags choose how it renders.
    /// </summary>
    public interface IMessageLinkComposeItemViewModel
    {
        bool IsSelected { get; }

        /* Mixed into selector entry - need to be clear how we map the presentation model here
         * if in doubt - the changes for PSD / DMSB worked as a test case for the model (PLUS new entitites)
         */
        bool IsSectionTitle { get; }
        bool IsItem { get; }
        // Specialisation of item, for now
        bool IsPlaceholder { get; }

        /* Preview support - usefilln editing. Can't just render entity...
         */
        ICommand PreviewCommand { get; }

        /// <summary>
        /// The link shown by an item row.
        /// </summary>
        PatientInformationLink Entity { get; }
    }
}
