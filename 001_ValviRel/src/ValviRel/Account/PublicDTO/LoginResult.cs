/*
 * Login outcome that adds no members to UserResult and serializes the same way.
 */
namespace Valvirel.Account.PublicDto
{
    public class LoginResult : UserResult
    {
    }
}
