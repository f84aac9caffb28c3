/*
 * Builds the entity editing screen from two child models over one reception stream service: one
 * for creating entities and one for associating them. It adds a save/cancel pair. Save commits all
 * pending changes with a fixed message, and Cancel discards local changes synchronously. Only the
 * association model is kept for disposal.
 */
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
    public class EntityManagementViewModel : ViewModelBase, IDisposable
    {
        private readonly IDisposable _dispose;

        /// <summary>
        /// Entity edits are local commands of the content service: Save commits them all, Cancel
        /// drops them.
        /// </summary>
        public EntityManagementViewModel(IDesktopSchedulerProvider schedulerProvider, IReceptionStreamService receptionStreamService)
        {
            CreationModel = new EntityCreationViewModel(schedulerProvider, receptionStreamService);
            var associationModel = new EntityAssociationViewModel(schedulerProvider, receptionStreamService);
            AssociationModel = associationModel;
            SaveCancel = new SaveCancelViewModel(
                () => receptionStreamService.CommitChanges("Edited entities"),
                () =>
                {
                    receptionStreamService.DiscardLocalChanges();
                    // Cancel has no asynchronous work, so it returns an already completed task.
                    return System.Threading.Tasks.Task.CompletedTask;
                });
            _dispose = associationModel;
        }

        public IEntityCreationViewModel CreationModel { get; }
        public IEntityAssociationViewModel AssociationModel { get; }
        public SaveCancelViewModel SaveCancel { get; }
        /// <summary>
        /// Disposes only the association model; the creation model's service subscription is not
        /// disposed here.
        /// </summary>
        public void Dispose() => _dispose.Dispose();
    }   
 
}
