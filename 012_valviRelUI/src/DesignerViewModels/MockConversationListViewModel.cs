/*
 * Derives from the conversation list view model, passing null for every dependency and 10 as the
 * fifth argument.
 */
using valviRel.UI.ExternalEmail.ConversationList;

namespace valviRel.UI.DesignerViewModels
{
    public class MockConversationListViewModel : ConversationListViewModel
    {
        public MockConversationListViewModel()  : base(null, null, null,null, 10,null )
        {
        }
    }
}
