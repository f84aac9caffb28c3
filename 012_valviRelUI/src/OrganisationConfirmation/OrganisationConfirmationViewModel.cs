/*
 * Shows a connected organisation's name, national code and system username in a confirmation view,
 * with a close command that runs the given action. Disposing the view model disposes the tracking
 * handle passed in. Closing alone does not dispose that handle.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.OrganisationConfirmation
{
    [ExcludeFromCodeCoverage]
    public class OrganisationConfirmationViewModel : ViewModelBase, IDisposable
    {
        private readonly IDisposable _tracking;

        public OrganisationConfirmationViewModel(
            ConnectedOrganisation organisation,
            Action fnClose,
            IDisposable tracking
            )
        {
            Name = organisation.OrganisationName;
            NationalCode = organisation.NationalCode;
            User = organisation.SystemUsername;
            CloseCommand = new RelayCommand(fnClose);
            _tracking = tracking;
        }

        public string Name { get; }
        public string NationalCode { get; }
        public string User { get; }
        public ICommand CloseCommand { get; }
        
        public void Dispose() => _tracking.Dispose();
    }
}
