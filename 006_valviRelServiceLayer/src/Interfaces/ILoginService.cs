/*
 * Login flows by password, or passwordless by email or by user id, plus the magic-link check,
 * logout and an observable of user state.
 */
using Valvirel.Library.Extensions;
using valviRel.Shared.Classes;
using System;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface ILoginService
    {
        Task<bool> IsLoggedIn();

        Task<Result> LoginWithPassword(string username, string password);

        Task<Result> LoginWithPasswordWith2FaForPlayWrightTests(string username, string password);

        Task<bool> RequestRegisterOrPasswordlessLogin(string email);

        Task<bool> LoginWithPasswordless(string email, string token, PasswordlessType passwordlessType);

        /// <summary>
        /// Adds a loginCorrelationId, which the email-based passwordless variant does not take.
        /// </summary>
        Task<bool> LoginWithPasswordlessById(string applicationUserId, string token, PasswordlessType passwordlessType, string loginCorrelationId);

        bool CanShowMagicLink();

        Task<bool> Logout();

        IObservable<AuthorisedUserState> PerformLoginWithObservableUserState();
    }

    /// <summary>
    /// MagicLink is fixed at 0, and Code follows implicitly as 1.
    /// </summary>
    public enum PasswordlessType
    {
        MagicLink = 0,
        Code
    }
}
