/*
 * Exposes the welcome screen's continue command, which just calls the onNext callback supplied by
 * the caller.
 */
using System;
using System.Windows.Input;
using valviRel.UI;

namespace valviRel.Updater.FirstInstall
{
    public class WelcomeViewModel : ViewModelBase
    {
        public WelcomeViewModel(Action onNext)
        {
            ContinueButton = new RelayCommand(onNext);
        }

        public ICommand ContinueButton { get; }
    }
}
