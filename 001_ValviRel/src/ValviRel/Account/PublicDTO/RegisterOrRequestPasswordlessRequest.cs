/*
 * Holds an email, validated only for address format, and an optional product, set by the
 * constructor yet still writable.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Account.PublicDto;

public class RegisterOrRequestPasswordlessRequest
{
    public RegisterOrRequestPasswordlessRequest(string email, ProductType? product)
    {
        Email = email;
        Product = product;
    }

    [EmailAddress]
    public string Email { get; set; }

    public ProductType? Product { get; set; }
}
