/*
 * Contract for any object that exposes an email address.
 */
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities.ClinicianMessaging
{
    public interface IEmailable
    {
        string EmailAddress { get; }
    }
}
