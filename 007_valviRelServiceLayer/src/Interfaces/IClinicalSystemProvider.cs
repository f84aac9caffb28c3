using System;

namespace valviRel.Domain
{
    /// <summary>
    /// The clinical (principal) systems seen as one: connection, user and organisation, the open
    /// patient, appointments and optional features.
    /// </summary>
    public interface IClinicalSystemProvider : ISystemProviderConnection, ISystemProviderUser, ISystemProviderPatient,
        ISystemProviderAppointments, ISystemProviderFeatures, IDisposable
    {
    }
}
