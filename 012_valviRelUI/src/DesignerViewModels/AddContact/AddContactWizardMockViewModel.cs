/*
 * Subclasses AddContactWizardViewModel with a parameterless constructor that gives its base fixed
 * design-time services, a sample address and simple lambdas.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Common.Dialog;
using valviRel.UI.ExternalEmail.AddContact;
using Valvirel.Library.Extensions;
using System.Threading.Tasks;

namespace valviRel.UI.DesignerViewModels.AddContact
{
    public class AddContactWizardMockViewModel : AddContactWizardViewModel
    {
        /// <summary>
        /// Both Create arguments are null; the two one-argument lambdas return true for any input,
        /// and the task callback returns an already completed task.
        /// </summary>
        public AddContactWizardMockViewModel() : base(
            _ => true,
            DesignTimeScheduler.Instance,
            new DesignTimeEmailService(),
            new DialogServiceFactory().Create(null, null),
            "sample.contact@mail.example",
            () => Task.CompletedTask,
            Actions.Empty<EmailContact>,
            _ => true)
        { }
    }
}
