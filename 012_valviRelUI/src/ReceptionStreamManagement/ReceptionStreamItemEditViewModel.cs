/*
 * Backs an editor for one reason-for-calling item, where each change to the title, visibility,
 * search terms or comment is sent to the content service as it is made, and save and cancel go to
 * functions supplied by the caller. ContentVisibleOption turns the dto's visibility flag into one
 * of two fixed choices. SaveCancelViewModel wraps the save and cancel callbacks and shows the
 * error from the last save. The main view model loads its fields from the dto and the detail
 * summaries. It also builds two entity selection lists that share one AllEntitiesManager, which
 * reads back the entities used in both lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Windows;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Constants;
using valviRel.UI.Shared;

namespace valviRel.UI.ReceptionStreamManagement
{
    public class ContentVisibleOption
    {
        public static ContentVisibleOption Visible { get; } = new ContentVisibleOption("Everyone", true);
        public static ContentVisibleOption Hidden { get; } = new ContentVisibleOption("Hidden", false);
        
        /// <summary>
        /// Hidden comes first, so the choice list shows Hidden above Everyone.
        /// </summary>
        public static ImmutableArray<ContentVisibleOption> Options { get; } = ImmutableArray.Create(Hidden, Visible);
        
        /// <summary>
        /// Returns one of the two shared instances, so WhoCanSee is the same object as its matching
        /// item in Options.
        /// </summary>
        public static ContentVisibleOption FromVisible(bool isVisible) => isVisible ? Visible : Hidden;
        
        /// <summary>
        /// The constructor is private, so Visible and Hidden are the only instances that can exist.
        /// </summary>
        private ContentVisibleOption(string display, bool toVisible)
        {
            Display = display;
            ToVisible = toVisible;
        }

        public string Display { get; }
        public bool ToVisible { get; }
        
        public override string ToString() => Display;
    }
    
    public class SaveCancelViewModel : ViewModelBase, ISaveCancelViewModel
    {
        private string _saveError;
        
        public SaveCancelViewModel(Func<System.Threading.Tasks.Task<Result>> fnSave, Func<System.Threading.Tasks.Task> fnCancel)
        {
            SaveButton = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(
                async () =>
                {
                    var result = await fnSave();
                    // A null result sets SaveError to null, which also clears an error left by an
                    // earlier save.
                    SaveError = result?.Error;
                }, "Save");
                
                CancelCommand = new AsyncRelayCommand(fnCancel);
        }
        
        public ButtonSpinnerViewModel SaveButton { get; }
        
        public string SaveError
        {
            get => _saveError;
            private set => this.SetProperty(ref _saveError, value);
        }
        
        public System.Windows.Input.ICommand CancelCommand { get; }
    }
    
    public class ReceptionStreamItemEditViewModel : ReceptionStreamItemBaseViewModel, IReceptionStreamItemEditViewModel
    {
        private string _reason;
        private ContentVisibleOption _whoCanSee;
        private string _comment;

        private readonly Action _onEditReason;
        private readonly Action _onEditWhoCanSee;
        private readonly Action _onEditComment;
        private readonly TextBoxList _searchTerms;

        /// <summary>
        /// Turns CRLF into LF before splitting. For example, "a\r\nb\n" gives ["a", "b", ""],
        /// because a trailing newline leaves an empty last line. Null or empty text gives an empty
        /// array.
        /// </summary>
        public static ImmutableArray<string> SplitNewLines(string text) =>
            string.IsNullOrEmpty(text) ? ImmutableArray<string>.Empty : text.Replace("\r\n", "\n").Split('\n').ToImmutableArray();

        /// <summary>
        /// Returns null when textItems is null. Otherwise it joins the lines with CRLF, which
        /// SplitNewLines turns back into the same lines.
        /// </summary>
        public static string TextFromLines(ImmutableArray<string>? textItems) => textItems?.ToSeperatedString("\r\n");
        
        public static TextBoxList CreateTextBoxList(bool acceptsNewline, Action onUpdateText) =>
            new TextBoxList(acceptsNewline, new Thickness(0,0,0,3), new Thickness(), false, onUpdateText);
        
        public ReceptionStreamItemEditViewModel(
            IReasonForCalling dto,
            ImmutableArray<ReasonInfoSummaryViewModel> details,
            ISettingsService settingsService,
            IReceptionStreamContentService contentService,
            Func<System.Threading.Tasks.Task> fnCancel,
            Action fnPreview,
            Func<string, System.Threading.Tasks.Task<Result>> fnSave)
        {
            Id = dto.Id;
            // Fills the backing fields directly, bypassing the property setters, so loading the
            // dto sends no edits to the service.
            _reason = dto.Reason;
            _whoCanSee = ContentVisibleOption.FromVisible(dto.IsVisible);
            PreviewCommand = new RelayCommand(fnPreview);
            // The lambda reads Reason when Save runs, so the caller receives the title as it is at
            // save time.
            SaveCancel = new SaveCancelViewModel(() => fnSave(Reason), fnCancel);
            
            _onEditReason = () => contentService.EditReasonTitle(dto, Reason);
            _onEditWhoCanSee = () => contentService.EditReasonVisibility(dto, WhoCanSee.ToVisible);
            // The callback reads _searchTerms through the field, so each update sends the list's
            // full current text.
            _searchTerms = CreateTextBoxList(false, () => contentService.EditReasonSearchTerms(dto, _searchTerms.AllText));
            
            var searchTerms = dto.SearchTerms;
            // When the dto has no search terms, one blank entry with placeholder text is added, so
            // the list shows at least one editable row.
            var searchTermsCollection =
                searchTerms.Any()
                    ? searchTerms.ToImmutableList(x => _searchTerms.Create(x, "Click here to add text"))
                    : ImmutableList.Create(_searchTerms.Create("", "Click here to add text"));
            _searchTerms.SetState(searchTermsCollection);
            
            // Only the first Comment-type detail is used. If there is none, a new Guid becomes the
            // id that the section will be created under.
            var commentInfo = details.FirstOrDefault(x => x.Info.Type==ReasonInfoType.Comment);
            var detailId = commentInfo?.Info.Id ?? Guid.NewGuid().ToString();
            // The section creation is wrapped in a LazyHelper unit that _onEditComment evaluates
            // before it writes the body. The creation is therefore only requested from a comment
            // edit, and only when no comment detail existed at load.
            var lazyCreate = LazyHelper.CreateUnit(() =>
            {
                if (commentInfo == null) contentService.CreateDetailSection(dto, detailId, "Comment");
            });
            
            _onEditComment = () =>
            {
                LazyHelper.Evaluate(lazyCreate);
                var lines = SplitNewLines(Comment);
                contentService.EditDetailBody(dto, detailId, lines);
            };
            // A missing comment detail leaves _comment null.
            _comment = TextFromLines(commentInfo?.DisplayDetails);
            
            EntitiesEnabled = settingsService.GetAppSettings().IsFeatureEnabled(FeatureName.ContentEntityManagement);
            
            // _GetAllUsedEntities is passed as a delegate before Appropriate and NotAppropriate
            // are assigned.
            var allEntitiesManager = new AllEntitiesManager(contentService.GetAllEntities(), _GetAllUsedEntities);
            // Collects the entity data from every Appropriate-type detail into a single flat
            // array. NotAppropriate details are gathered the same way below.
            var appropriateEntitiesDtos = details.Select(x => x.Info).Where(x=>x.Type == ReasonInfoType.Appropriate).ToImmutableArrayMany(x => x.EntityData);
            Appropriate = new EntitySelectionViewModel(dto, allEntitiesManager, appropriateEntitiesDtos, contentService, true);
            var notAppropriateEntitiesDtos = details.Select(x => x.Info).Where(x=>x.Type == ReasonInfoType.NotAppropriate).ToImmutableArrayMany(x => x.EntityData);
            NotAppropriate = new EntitySelectionViewModel(dto, allEntitiesManager, notAppropriateEntitiesDtos, contentService, false);
            // Called once both selection lists exist, so the shared manager sees the entities from
            // both.
            allEntitiesManager.RegisterChange();
        }

        public override string Id { get; }
        public override ReasonItemModelMode Mode => ReasonItemModelMode.Edit;

        public override string GetTitle() => Reason;

        public string Reason
        {
            get => _reason;
            // Hands the edit action to SetPropertyWithAction, which pushes the new title to the
            // content service.
            set => this.SetPropertyWithAction(ref _reason, value, _ => _onEditReason(), nameof(Reason));
        }

        public string Comment
        {
            get => _comment;
            // Each change resends the whole comment, split into lines, as the detail body.
            set => this.SetPropertyWithAction(ref _comment, value, _ => _onEditComment(), nameof(Comment));
        }

        public bool EntitiesEnabled { get; }

        public EntitySelectionViewModel Appropriate { get; }
        public EntitySelectionViewModel NotAppropriate { get; }
        
        public ContentVisibleOption WhoCanSee
        {
            get => _whoCanSee;
            set => this.SetPropertyWithAction(ref _whoCanSee, value, _ => _onEditWhoCanSee(), nameof(WhoCanSee));
        }

        public ImmutableArray<ContentVisibleOption> WhoCanSeeOptions { get; } = ContentVisibleOption.Options;

        public IEnumerable<TextBoxWithCommandViewModel> SearchTerms => _searchTerms.Items;

        public System.Windows.Input.ICommand PreviewCommand { get; }
        public ISaveCancelViewModel SaveCancel { get; }
        
        private ImmutableArray<ReasonEntityDisplay> _GetAllUsedEntities()
        {
            // Either list may still be null while the constructor is building them, so each one
            // falls back to an empty sequence.
            var concat = (Appropriate?.Entities ?? Enumerable.Empty<LinkedEntityViewModel>()).Concat(NotAppropriate?.Entities ?? Enumerable.Empty<LinkedEntityViewModel>());
            // Linked entities whose Entity is null are dropped from the result.
            return concat.Select(x => x.Entity).FilterNotNullImmutableArray();
        }

        private void OnReasonChanged(string value)
        {
            _onEditReason();
        }

        private void OnCommentChanged(string value)
        {
            _onEditComment();
        }

        private void OnWhoCanSeeChanged(ContentVisibleOption value)
        {
            _onEditWhoCanSee();
        }
    }
}
