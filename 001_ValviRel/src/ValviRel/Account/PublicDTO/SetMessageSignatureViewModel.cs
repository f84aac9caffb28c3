/*
 * Caps the signature at 40 characters; a longer one fails with "The Signature must be under 40
 * characters long."
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Account.PublicDto;

public class SetMessageSignatureViewModel
{
    [StringLength(40, ErrorMessage = "The {0} must be under {1} characters long.")]
    [DataType(DataType.Text)]
    [Display(Name = "Signature")]
    public string Signature { get; set; }
}
