/*
 * Contact details of a patient: calling name, SMS number and email.
 */
namespace valviRel.ServiceLayer.Entities
{
    public interface IPatientDetails
    {
        string CallingName { get; }
        string SMSNumber { get; }
        string EmailAddress { get; }
    }
}
