/*
 * Carries a password change form: the current password, a new password of 8 to 100 characters, and
 * a confirmation that must equal the new one.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Account.PublicDto
{
    public class ChangePasswordViewModel
    {
        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "Current password")]
        public required string OldPassword { get; set; }

        /// <summary>
        /// Given these settings, a 7-character value fails with "The New password must be at least
        /// 8 and at max 100 characters long."
        /// </summary>
        [Required]
        [StringLength(100, ErrorMessage = "The {0} must be at least {2} and at max {1} characters long.", MinimumLength = 8)]
        [DataType(DataType.Password)]
        [Display(Name = "New password")]
        public required string NewPassword { get; set; }

        /// <summary>
        /// Compare checks equality with NewPassword, and no Required attribute is set here.
        /// </summary>
        [DataType(DataType.Password)]
        [Display(Name = "Confirm new password")]
        [Compare("NewPassword", ErrorMessage = "The new password and confirmation password do not match.")]
        public required string ConfirmPassword { get; set; }
    }
}
