/*
 * Holds the fixed identity of one email folder (id, name, icon) and a predicate that decides which
 * topic summaries belong to it. Only UnreadCount can change, and its setter goes through the base
 * SetProperty helper.
 */
using System;

namespace valviRel.UI.ExternalEmail
{
    public class EmailFolderViewModel : ViewModelBase
    {
        int _unreadCount;

        public EmailFolderViewModel(string id, string folderName, IconKind icon, Predicate<ExternalEmailTopicSummaryViewModel> includeEmailPredicate)
        {
            Id = id;
            FolderName = folderName;
            Icon = icon;
            IncludesEmail = includeEmailPredicate;
        }

        public string Id { get; }

        public int UnreadCount
        {
            get => _unreadCount;
            set => SetProperty(ref _unreadCount, value);
        }

        public string FolderName { get; }

        public IconKind Icon { get; }

        public Predicate<ExternalEmailTopicSummaryViewModel> IncludesEmail { get; }
    }
}
