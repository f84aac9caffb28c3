/*
 * Converts ticket-service DTOs into service-layer types: it finds a referenced patient by
 * ValviRelId and maps that patient's external identity, and it turns a DTO ticket identity into a
 * TicketIdentity. MapTicketIdentity uses _MapTicketType to translate the type enum, and both put
 * the caller's member name into error logs. A missing id, type or patient yields null.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.Classes;
using valviRel.Shared.Patient;
using Serilog;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
  public static class TicketDtoExtensions
  {
    public static PatientIdentity? GetPatientIdentity(this Valvirel.Ticket.PublicDto.PatientThreadTicket ticket,
      string valvirelId)
    {
      // A ValviRelId appearing on more than one referenced patient with differing entries can make
      // this throw instead of returning null.
      var referencedPatients = ticket.ReferencedPatients.Value.ToImmutableDictionary(x => x.ValviRelId)
                                    .TryGetValue(
                                      valvirelId,
                                      out var patient)
                             ? patient
                             : null;

      // No referenced patient with this id gives null without logging.
      if (referencedPatients == null)
      {
        return null;
      }

      var chainPatientIdentity = PatientIdentityMapper.MapToPatientId(referencedPatients.PatientExternalIdentity);

      return chainPatientIdentity;
    }


    public static TicketIdentity MapTicketIdentity(
      this Valvirel.Ticket.PublicDto.TicketIdentity ticket,
      [CallerMemberName] string caller = null)
    {
      if (ticket == null)
      {
        return null;
      }

      // The caller is passed on explicitly so that errors logged inside _MapTicketType name the
      // original caller rather than MapTicketIdentity.
      var mappedTicketType = _MapTicketType(ticket.Type, caller);
      // Both id and type are required, so a known id with an unmapped type is still rejected.
      if (ticket.Id == null || mappedTicketType == null)
      {
        Log.Error("{caller}: Expecting ticket identity to be set", caller);
        return null;
      }

      // The cast unwraps the nullable, which the check above guarantees holds a value.
      return new TicketIdentity((TicketIdentity.IdentityType)mappedTicketType, ticket.Id);
    }

    static TicketIdentity.IdentityType? _MapTicketType(
      Valvirel.Ticket.PublicDto.TicketIdentityType? ticketType,
      [CallerMemberName] string caller = null)
    {
      switch (ticketType)
      {
        // A null type is not logged here; MapTicketIdentity logs the missing identity instead.
        case null:
          return null;
        case Valvirel.Ticket.PublicDto.TicketIdentityType.Sms:
          return TicketIdentity.IdentityType.SMS;
        case Valvirel.Ticket.PublicDto.TicketIdentityType.Note:
          return TicketIdentity.IdentityType.Note;
        case Valvirel.Ticket.PublicDto.TicketIdentityType.HealthcareEmail:
          return TicketIdentity.IdentityType.HealthcareEmail;
        case Valvirel.Ticket.PublicDto.TicketIdentityType.PatientEmail:
          return TicketIdentity.IdentityType.PatientEmail;
        case Valvirel.Ticket.PublicDto.TicketIdentityType.NhsAppMessage:
          return TicketIdentity.IdentityType.NhsAppMessage;
        case Valvirel.Ticket.PublicDto.TicketIdentityType.Conversation:
          return TicketIdentity.IdentityType.Conversation;
      }

      // Reached by any enum value that has no case above.
      Log.Error("{caller}: Could not map TicketType: {ticketType}", caller, ticketType);
      return null;
    }
  }
}
