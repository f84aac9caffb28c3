/*
 * Stands in for the email address box and its directory pop-over at design time. The constructor
 * creates the PopOverViewModel with a null argument. TextBox carries only watermark text; its
 * other arguments are null or false. SelectedContact is a fixed contact whose source is ValviRel.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.ExternalEmail;
using valviRel.UI.Shared.Components;
using valviRel.UI.Shared.Components.Forms;
using System;

namespace valviRel.UI.DesignerViewModels
{
    public class EmailAddressBoxWithDirectoryPopOverMockViewModel : IEmailAddressBoxWithDirectoryPopOverViewModel
    {
        public EmailAddressBoxWithDirectoryPopOverMockViewModel()
        {
            PopOver = new PopOverViewModel(null);
        } 

        public ITextBoxViewModel TextBox { get; } = new TextBoxViewModel("watermark", null, false, null, null, null, null, null, null, null);

        public IPopOverViewModel PopOver { get; }

        public int TotalContactsCount { get; } = 10;

        public string Text { get; set; }

        public bool InErrorState { get; set; }

        public bool PickedContactFromDirectory { get; set; }

        public int FilteredContactsCountWhenContactSelected { get; set; }

        public EmailContact SelectedContact { get; } = new EmailContact("1", "test@nhs.net", null, null, null, null, EmailContactSourceType.ValviRel, false, null, null, null, null, null);

        public RelayCommand<EmailContact> ContactClickedCommand { get; }

        /// <summary>
        /// Returns null for every address, null and empty included, so a caller checking for a
        /// directory match always finds none.
        /// </summary>
        public EmailContact TryGetDirectoryContact(string emailAddress)
        {
            return null;
        }

        /// <summary>
        /// Throws NotImplementedException, so a clear action wired to this mock fails when it is
        /// invoked.
        /// </summary>
        public void ClearTextBox()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Does nothing, so disposing the mock any number of times has no effect.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
