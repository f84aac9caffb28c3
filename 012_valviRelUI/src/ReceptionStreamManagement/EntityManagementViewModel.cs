using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.UI.Administration;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Content;
using System;

namespace valviRel.UI.ReceptionStreamManagement
{
    /// <summary>
    /// Owns the creation, association and save/cancel parts and releases its subscriptions when
    /// disposed.
    /// </summary>
    public class EntityManagementViewModel : ViewModelBase, IDisposable
    {
        private readonly IDisposable _dispose;
        public IEntityCreationViewModel CreationModel { get; }
        public IEntityAssociationViewModel AssociationModel { get; }
        public SaveCancelViewModel SaveCancel { get; }
        public void Dispose() => _dispose.Dispose();
    }   
 
}
