/*
 * Request body carrying national codes, commit details and raw command objects; DataAnnotations
 * reject a missing value for each field, while commit details may be an empty string.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Desktop.PublicDto
{
    public class ContentTemplatePostObject
    {
        [Required]
        public ImmutableArray<string>? NationalCodes { get; set; }

        [Required(AllowEmptyStrings = true)]
        public string CommitDetails { get; set; }

        [Required]
        public ImmutableArray<object>? Commands { get; set; }
    }
}
