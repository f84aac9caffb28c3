/*
 * Signature for reporting a contact change as a pair of SMS and email values.
 */
namespace valviRel.UI.MessagePatient.Compose
{
    public delegate void ContactChanged(string sms, string email);
}
