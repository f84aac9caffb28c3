using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.Classes;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;

namespace valviRel.ServiceLayer.Content
{
    public interface IContentStateManager
    {
        ReasonForCalling? GetReason(IReasonForCalling? reason);
        ReasonForCalling? GetReasonAtCommit(IReasonForCalling reason, string commitId);
        ContentQueryItem? GetQueryModel(string reasonId);
        ImmutableArray<ContentQuerySectionSet> GetReachedSections(string reasonId);
        ImmutableArray<ContentEntityMappingData> GetAllEntityMaps();
        IObservable<CompleteReasonSet> GetObservableAllReasonsForCalling();
        IObservable<ImmutableArray<ReasonEntity>> GetObservableEntities();
        ImmutableArray<ReasonEntity> GetAllEntities();
        IObservable<ImmutableArray<ContentCommitDisplay>> GetObservableServerCommits();
        IObservable<ImmutableArray<ContentCommandDisplay>> GetObservableLocalCommands();
        IObservable<CardHistory> GetObservableCardHistory(string reasonId);
        ImmutableArray<ContentCommandDisplay> GetCommandsForCommit(string commitId);
        ImmutableArray<ReasonForCalling> GetAllReasonsForCalling();
        ImmutableArray<ContentCommandData> GetPendingCommands();
        ImmutableArray<ContentCommandData> GetPendingCommandsForReason(string reasonId);
        ImmutableArray<SearchRank> GetSearchRanks(ReasonForCalling reason);
        ContentModel GetDownloadedModel();
        void SetDownloadedState(ImmutableArray<ContentCommitStructured> commits);
        void SetManuallyLoadedState(ImmutableArray<ContentCommandData> commands);
        void AddTemporaryCommit(ContentPostStateStructured commit);
        void AddLocalCommand(ContentCommandData command, bool processEagerly = false);
        bool UserHasLocalEdits();
        bool UserHasLocalEditsForReason(string reasonId);
        void DiscardLocalChanges();
        void DiscardLocalChangesForReason(string reasonId);
        void Undo();
        void Redo();
        IObservable<bool> GetObservableCanUndo();
        IObservable<bool> GetObservableCanRedo();
    }
}

