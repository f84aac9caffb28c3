/*
 * Base for the sender interfaces here; it exposes only the SendMessage button model.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.MessagePatient.Compose;

namespace valviRel.UI.MessagePatient
{
    public interface IPatientSenderViewModel
    {
        PatientAdviceButtonViewModel SendMessage { get; }
    }
}
