/*
 * Declares validation of a list of ConsultationItemDto that returns an array of strings, and a
 * method that returns a redacted string form of the same list.
 */
using System.Collections.Generic;
using valviRel.Shared.DTO.AmbientScribe;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IConsultationItemValidator
    {
        string[] ValidateConsultationItems(List<ConsultationItemDto> consultationItems);
        string GetRedactedConsultationItems(List<ConsultationItemDto> consultationItems);
    }
}
