/*
 * Defines small transport shapes reused across requests: SNOMED codes, a list response of full
 * codes, and patient external identities. A PatientExternalIdentityDto holds one or more
 * PatientExternalIdDto entries, each pairing an IdType with its value. Ids from the shared model
 * are converted through CreateFromShared.
 */
using valviRel.Shared.Classes;

using System;
using System.Collections.Immutable;

// Basic classes that are not tied to a specific use case
namespace valviRel.Shared.DTO
{
  public class SnomedCode
  {
    public static SnomedCode Create(string conceptId)
    {
      return new SnomedCode { ConceptId = conceptId };
    }
    public string ConceptId { get; set; }
  }

  public class SnomedCodeFull : SnomedCode
  {
    public string Term { get; set; }
    public string DescriptionId { get; set; }
  }

  public class SnomedCodesListResponse
  {
    public ImmutableArray<SnomedCodeFull> Items { get; set; }
  }

  public class PatientExternalIdentityDto
  {
    /// <summary>
    /// Wraps the single id in a one-element array, so a null dto is stored as that one null
    /// element.
    /// </summary>
    public static PatientExternalIdentityDto FromSingleId(PatientExternalIdDto dto)
    {
      return new PatientExternalIdentityDto
      {
        PatientExternalIds = ImmutableArray.Create(dto)
      };
    }

    /// <summary>
    /// With no arguments the result holds an empty array, not null.
    /// </summary>
    public static PatientExternalIdentityDto FromMultipleIds(params PatientExternalIdDto[] dtos)
    {
      return new PatientExternalIdentityDto
      {
        PatientExternalIds = dtos.ToImmutableArray()
      };
    }

    /// <summary>
    /// Nullable, so an unset identity can be told apart from one holding an empty array.
    /// </summary>
    public ImmutableArray<PatientExternalIdDto>? PatientExternalIds { get; set; }
  }

  public class PatientExternalIdDto
  {
    public static PatientExternalIdDto CreateFromShared(Classes.PatientExternalId externalId)
    {
      return new PatientExternalIdDto
      {
        Type = externalId.Type.ToExternalDtoIdType(),
        Value = externalId.Value
      };
    }

    [System.ComponentModel.DataAnnotations.Required]
    public IdType Type { get; set; }

    [System.ComponentModel.DataAnnotations.Required]
    public string Value { get; set; }

    /// <summary>
    /// Each member has an explicit number, so members added at the end leave the existing numeric
    /// values unchanged.
    /// </summary>
    public enum IdType
    {
      None = 0,
      NhsNumber = 1,
      Altatec = 2,
      [ObsoleteAttribute("No valid use - best to be kept so enum values do not change... would break legacy Clients")]
      Dummy = 3,
      SystmOne = 4,
      Vision = 5,
      Hospital = 6,
      ChiNumber = 7,
      UnmatchedNhsNumber = 8,
      IntegrationApp = 9
    }
  }
}
