/*
 * Search input: organisation id, NHS number and date of birth, each nullable.
 */
using System;

namespace valviRel.Shared.DTO
{
    public class PdsSearchRequest
    {
        public int? OrganisationId { get; set; }
        public string NhsNumber { get; set; }
        public DateTimeOffset? DateOfBirth { get; set; }
    }
}
