/*
 * Declares editing of reception reason-for-calling content. It exposes observables of reasons,
 * entities, server commits, local commands and per-reason card history. Local commands can be
 * undone, redone, discarded or committed with a comment, either wholly or for one reason. Content
 * can also be loaded from a file, uploaded to organisations by national code, and exported as
 * text.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using Valvirel.Library.Extensions;
using Valvirel.Desktop.PublicDto;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IReceptionStreamContentService
    {
        IObservable<CompleteReasonSet> GetObservableAllReasonsForCalling();

        IObservable<ImmutableArray<ReasonEntity>> GetObservableEntities();

        ImmutableArray<ReasonEntity> GetAllEntities();

        ReasonForCalling GetReasonForCalling(IReasonForCalling reason);

        /// <summary>
        /// Resolves a reason as of a given commit id rather than from the current state.
        /// </summary>
        ReasonForCalling GetReasonForCallingAtCommit(IReasonForCalling reason, string commitId);

        IObservable<ImmutableArray<ContentCommitDisplay>> GetObservableServerCommits();

        IObservable<ImmutableArray<ContentCommandDisplay>> GetObservableLocalCommands();

        IObservable<CardHistory> GetObservableCardHistory(string reasonId);

        ImmutableArray<ContentCommandDisplay> GetCommandsForCommit(string commitId);
        Result CreateReason(string reasonTitle);

        /// <summary>
        /// processEagerly defaults to false.
        /// </summary>
        void AddCommand(ContentCommandData command, bool processEagerly = false);

        bool UserHasLocalEdits();
        bool UserHasLocalEditsForReason(string reasonId);

        void DiscardLocalChanges();
        void DiscardLocalChangesForReason(string reasonId);

        Task<Result> CommitChanges(string commitComment);
        Task<Result> CommitChangesForReason(string reasonId, string commitComment);

        void Undo();
        void Redo();

        /// <summary>
        /// Undo and redo availability are published as bool observables rather than queried.
        /// </summary>
        IObservable<bool> GetObservableCanUndo();
        IObservable<bool> GetObservableCanRedo();

        Task<Result> LoadManualContent(string filePath);

        /// <summary>
        /// Targets several organisations at once with one file path.
        /// </summary>
        Task<Result> UploadTemplateToOrganisations(ImmutableArray<string> nationalCodes, string filePath);

        Task ExportCardsToTextFile();
    }
}
