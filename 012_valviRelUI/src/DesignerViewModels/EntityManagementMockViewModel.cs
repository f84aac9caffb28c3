/*
 * Builds a SaveCancelViewModel whose save returns a failed Result with a message and whose cancel
 * does nothing. It then sets the save spinner active and executes the save command, so the
 * designer has a save attempt that ends in failure. Both delegates return already completed tasks.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.ReceptionStreamManagement;
using valviRel.UI.Shared;

namespace valviRel.UI.DesignerViewModels
{
    public class EntityManagementMockViewModel
    {
        public EntityManagementMockViewModel()
        {
            var saveCancel = new SaveCancelViewModel(()=>Task.FromResult(Result.Fail("Some Error")), ()=> Task.CompletedTask);

            saveCancel.SaveButton.IsSpinnerActive = true;
        
            saveCancel.SaveButton.Command.Execute(null);
            
            SaveCancel = saveCancel;
        }

        public IEntityCreationViewModel CreationModel { get; }

        public IEntityAssociationViewModel AssociationModel { get; }

        public SaveCancelViewModel SaveCancel { get; }
    }
}
