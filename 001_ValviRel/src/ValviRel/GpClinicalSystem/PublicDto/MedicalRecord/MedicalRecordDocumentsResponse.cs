/*
 * Response listing record document metadata: the id and file name are required, and the creation
 * time is optional.
 */
using System;
using System.Collections.Immutable;

namespace valviRel.GpClinicalSystem.PublicDto.MedicalRecord;

public class MedicalRecordDocumentsResponse
{
    /// <summary>
    /// Not marked required, unlike the metadata fields below.
    /// </summary>
    public ImmutableArray<MedicalRecordDocumentMetadata> Items { get; set; }
}

public class MedicalRecordDocumentMetadata
{
    public required string DocumentId { get; set; }
    public required string FileName { get; set; }

    public DateTime? CreatedAt { get; set; }
}
