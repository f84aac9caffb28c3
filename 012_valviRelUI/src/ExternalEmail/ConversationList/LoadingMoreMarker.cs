/*
 * A list item that marks where more conversations are loading. It exposes loading and error flags
 * and a retry command for the view.
 */
using System;
using System.Windows.Input;

namespace valviRel.UI.ExternalEmail.ConversationList
{
    public class LoadingMoreMarker : ViewModelBase, IConversationListItem
    {
        private bool _isLoading;
        private bool _loadingError;

        /// <summary>
        /// A new GUID per instance gives each marker its own Id.
        /// </summary>
        public string Id { get; } = Guid.NewGuid().ToString();

        public LoadingMoreMarker(ICommand retryCommand)
        {
            RetryCommand = retryCommand;
        }

        public ICommand RetryCommand { get; }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public bool LoadingError
        {
            get => _loadingError;
            set => SetProperty(ref _loadingError, value);
        }

        /// <summary>
        /// Always MinValue. It compares earlier than any conversation's LastUpdated, except one
        /// that is also MinValue.
        /// </summary>
        public DateTimeOffset LastUpdated => DateTimeOffset.MinValue;
    }
}
