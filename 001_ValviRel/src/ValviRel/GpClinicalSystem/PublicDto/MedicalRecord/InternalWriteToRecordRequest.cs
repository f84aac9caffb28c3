/*
 * Internal command for writing a consultation to a patient's record, tied to an organisation, a
 * patient and an optional user. It also carries the product flow context and object that caused
 * the write, plus optional patient-message details.
 */
using System;
using valviRel.Shared.MedicalRecord;

namespace valviRel.GpClinicalSystem.PublicDto.MedicalRecord;

public class InternalWriteToRecordRequest
{
    public required int OrganisationId { get; set; }
    public int? UserId { get; set; }
    public required int PatientId { get; set; }
    public required WriteToRecordContext Context { get; set; }
    public required CreateConsultation ConsultationDetails { get; set; }
    public PatientMessageContext? PatientMessage { get; set; }
}

/// <summary>
/// Four free-form strings naming the product flow and the object (context, type, id) the write came
/// from.
/// </summary>
public record WriteToRecordContext(string ProductFlowContext, string ObjectContext, string ObjectType,
    string ObjectId);

/// <summary>
/// Unlike the outer request, UserId is required here.
/// </summary>
public record PatientMessageContext(int PatientId, int OrganisationId, int UserId, DateTimeOffset CreatedAt);
