/*
 * Declares the login screen's view-model contracts: email input with validation, focus and a back
 * action; a login-or-register wrapper with registration and help commands; a login model with its
 * current child and magic-link progress; and two small roles for error text and magic-link status.
 */
using System;
using valviRel.Desktop.Shared.ViewModels;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.UI.Login
{
    public interface IEmailInputViewModel
    {
        string Email { get; set; }
        string ErrorMessage { get; }
        FocusManager FocusManager { get; }
        bool IsVisible { get; set; }

        bool IsEmailValid();
        bool ResetEmailValid();

        void SetBackButtonCommand(Action back);
    }

    public interface ILoginOrRegisterViewModel
    {
        ILoginViewModel Login { get; }
        System.Windows.Input.ICommand OnRegistrationPress { get; }
        System.Windows.Input.ICommand OnHelpPress { get; }
    }

    public interface ILoginViewModel
    {
        ViewModelBase CurrentChild { get; }
        IEmailInputViewModel EmailInput { get; }
        bool ShowMagicLinkProgress { get; }

        void UpdateFromMagicLinkStatus(MagicLinkStatus magicLinkStatus);
    }

    public interface ILoginErrorMessage
    {
        string ErrorMessage { get; }
        void SetErrorMessage(string errorMessage);
    }

    /// <summary>
    /// Its method matches ILoginViewModel's signature, so one class implementing both satisfies
    /// them with a single method.
    /// </summary>
    public interface IUpdateFromMagicLinkStatus
    {
        void UpdateFromMagicLinkStatus(MagicLinkStatus magicLinkStatus);
    }
}
