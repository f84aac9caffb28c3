/*
 * Account view model. Email must be set in initializers and must pass the email format check,
 * while IsEmailConfirmed may stay null.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Account.PublicDto
{
    public class IndexViewModel
    {
        [Display(Name = "Full name")]
        public string FullName { get; set; }

        public bool? IsEmailConfirmed { get; set; }

        [Required]
        [EmailAddress]
        public required string Email { get; set; }
    }
}
