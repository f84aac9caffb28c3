/*
 * Fills the item edit form with sample data: a reason, a two-line comment, four search term boxes
 * and two entity selections. Three user entities back one AllEntitiesManager that both selections
 * share. Every entity is converted with _WithData, which attaches no comments. SaveCancel gets a
 * save that always fails, and it is executed with its spinner left on.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.ReceptionStreamManagement;
using valviRel.UI.Shared;
using Valvirel.Desktop.PublicDto;

namespace valviRel.UI.DesignerViewModels
{
    public class ReceptionStreamItemEditViewMockViewModel : IReceptionStreamItemEditViewModel
    {
        public ReceptionStreamItemEditViewMockViewModel()
        {
            {
                Reason = "Massive Elbow Syndrome";
                Comment = new []{ "Comment 1", "Comment 2"}.ToSeperatedString("\r\n");
                var appropriateEntities = new[]
                {
                    new ReasonEntity("1", ContentEntityType.User, "Dr Bond"),
                    new ReasonEntity("2", ContentEntityType.User, "Barry"),
                    new ReasonEntity("3", ContentEntityType.User, "Jo Example")
                }.ToImmutableArray();

                // The second argument is a delegate that always returns an empty
                // ImmutableArray<ReasonEntityDisplay>.
                var manager = new AllEntitiesManager(appropriateEntities, () => ImmutableArray<ReasonEntityDisplay>.Empty);

                // This selection lists all three entities and receives true as its last argument.
                // NotAppropriate receives false.
                Appropriate = new EntitySelectionViewModel(null, 
                    manager, 
                    appropriateEntities.ToImmutableArray(x => _WithData(x)), 
                    null, 
                    true);
                NotAppropriate = new EntitySelectionViewModel(null, 
                    manager, 
                    appropriateEntities.Skip(1).ToImmutableArray(x => _WithData(x)),
                    null, 
                    false);

                // All four search term boxes are created from this one list, which was built with
                // false and Actions.Empty. Each box gets the same placeholder text.
                var searchBox = ReceptionStreamItemEditViewModel.CreateTextBoxList(false, Actions.Empty);

                SearchTerms = new[]{"Massive", "Elbow", "Syndrome", "Joke Condition"}.ToImmutableArray
                    (x => searchBox.Create(x, "Click here to add text"));

                var saveCancel = new SaveCancelViewModel(() => Task.FromResult(Result.Fail("Mystery Fail")), () => Task.CompletedTask);
                // Here the command runs before the spinner flag is set, the reverse of
                // EntityManagementMockViewModel, so IsSpinnerActive = true is the last value
                // written.
                saveCancel.SaveButton.Command.Execute(null);
                saveCancel.SaveButton.IsSpinnerActive = true;

                SaveCancel = saveCancel;
            }
        }

        /// <summary>
        /// comments is a params array, so a call with only the entity gets an empty comment list.
        /// The fourth value is always null.
        /// </summary>
        static ReasonEntityData _WithData(ReasonEntity x, params string[] comments) => new(x.EntityId, x.EntityType, x.EntityName, null, comments.ToImmutableArray());
        
        public string Reason { get; set; }

        public  ContentVisibleOption WhoCanSee { get; set; } = ContentVisibleOption.Visible;

        public IEnumerable<TextBoxWithCommandViewModel> SearchTerms { get; }

        public string Comment { get; set; }

        public ImmutableArray<ContentVisibleOption> WhoCanSeeOptions { get; } = ContentVisibleOption.Options;

        public bool EntitiesEnabled { get; } = true;

        public EntitySelectionViewModel Appropriate { get; }

        public EntitySelectionViewModel NotAppropriate { get; }

        public ICommand PreviewCommand { get; }

        public ISaveCancelViewModel SaveCancel { get; }
    }
}
