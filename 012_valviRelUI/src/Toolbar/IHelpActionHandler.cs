/*
 * Contract for acting on a help action. Callers that omit openGetHelpIfNull pass true.
 */
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.Toolbar
{
    public interface IHelpActionHandler
    {
        void Handle(HelpAction help, bool openGetHelpIfNull = true);
    }
}
