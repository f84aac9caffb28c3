using System;

namespace Valvirel.Ticket.PublicDto
{
    public interface IPatientThreadItemIdentity
    {
        PatientThreadContentType Type { get; }
        string Id { get; }
    }

    /// <summary>
    /// A thread item as it travels from the server, whatever its content.
    /// </summary>
    public interface IPatientThreadTransportItem
    {
        string Id { get; }
        DateTimeOffset CreatedAt { get; }
    }
}
