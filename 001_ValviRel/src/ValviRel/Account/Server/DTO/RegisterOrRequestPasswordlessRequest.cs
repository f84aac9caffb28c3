/*
 * Holds an email and an optional product. The EmailAddress check runs only during model
 * validation, not in the constructor.
 */
using System.ComponentModel.DataAnnotations;
using Valvirel.Account.PublicDto;

namespace valviRel.Account.Server.DTO {
	public class RegisterOrRequestPasswordlessRequest {
		public RegisterOrRequestPasswordlessRequest (string email, ProductType? product){
			Email = email;
			Product = product;
		}
		
		[EmailAddress]
		public string Email { get; set; }
		public ProductType? Product { get; set; }
	}
}
