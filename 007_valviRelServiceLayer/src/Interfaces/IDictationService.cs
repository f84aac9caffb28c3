/*
 * Declares one asynchronous operation that registers the dictation toggle hotkey for an
 * OrganisationIdentity.
 */
using valviRel.Shared.Classes;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IDictationService
    {
        Task RegisterDictationToggleHotkey(OrganisationIdentity organisationIdentity);
    }
}
