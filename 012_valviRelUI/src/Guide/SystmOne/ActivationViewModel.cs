/*
 * SystmOne registration step with one spinner button. The button runs the supplied registration
 * function on a background task, then either calls onSuccess or hands the failed result to onFail.
 */
using System;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;

namespace valviRel.UI.Guide.SystmOne
{
    public class ActivationViewModel : ViewModelBase
    {
        public ActivationViewModel(Func<RegistrationResult> fnTryRegister, Action onSuccess, Action<RegistrationResult> onFail)
        {
            TryRegisterButton = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(async () =>
            {
                // Task.Run keeps the registration call off the calling thread while the spinner
                // shows.
                var registrationResult = await Task.Run(fnTryRegister);
                if (registrationResult.RegisterSuccess) onSuccess();
                else onFail(registrationResult);
            }, true, text: "Register", executingText: "Registering...");
        }
        
        public ButtonSpinnerViewModel TryRegisterButton { get; }
    }
}
