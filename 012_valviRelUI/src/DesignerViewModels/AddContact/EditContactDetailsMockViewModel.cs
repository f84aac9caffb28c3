/*
 * Subclasses EditContactDetailsViewModel with a parameterless constructor that gives its base an
 * EmailContactMock, a design-time scheduler and a design-time email service.
 */
using valviRel.UI.Common.Dialog;
using valviRel.UI.ExternalEmail.AddContact;
using Valvirel.Library.Extensions;
using System.Threading.Tasks;

namespace valviRel.UI.DesignerViewModels.AddContact
{
    internal class EditContactDetailsMockViewModel : EditContactDetailsViewModel
    {
        /// <summary>
        /// The fifth argument is null, Actions.Empty fills both plain callback slots, the task
        /// callback completes at once, and the predicate returns true for every value.
        /// </summary>
        public EditContactDetailsMockViewModel()
        : base(
            new EmailContactMock(),
            DesignTimeScheduler.Instance,
            new DesignTimeEmailService(),
            new DialogServiceFactory().Create(null, null),
            null,
            Actions.Empty,
            () => Task.CompletedTask,
            _ => true,
            Actions.Empty)
        {
        }
    }
}
