using System;
using System.Windows.Input;
using valviRel.Shared.Messages;
using valviRel.UI.Shared;
using valviRel.Shared.AsyncHelpers;
using valviRel.WindowsForms;

namespace valviRel.UI.Guide.Altatec
{
    /// <summary>
    /// First Altatec activation step, so it offers Continue but no Back.
    /// </summary>
    public class ActivationViewModel1 : ViewModelBase
    {
        public ActivationViewModel1(Action next)
        {
            ContinueCommand = new RelayCommand(next);
        }
        
        public ICommand ContinueCommand { get; }
    }

    /// <summary>
    /// Shared shape for the middle Altatec steps, which each move one step back or forward through the
    /// supplied actions.
    /// </summary>
    public abstract class ActivationViewModelBackContinueBase : ViewModelBase
    {
        protected ActivationViewModelBackContinueBase(Action previous, Action next)
        {
            BackCommand = new RelayCommand(previous);
            ContinueCommand = new RelayCommand(next);
        }

        public ICommand BackCommand { get; }
        public ICommand ContinueCommand { get; }
    }
    
    public class ActivationViewModel2 : ActivationViewModelBackContinueBase
    {
        public ActivationViewModel2(Action previous, Action next) : base(previous, next) { }
    }
    
    public class ActivationViewModel3 : ActivationViewModelBackContinueBase
    {
        public ActivationViewModel3(Action previous, Action next) : base(previous, next) { }
    }
    
    public class ActivationViewModel4 : ActivationViewModelBackContinueBase
    {
        public ActivationViewModel4(Action previous, Action next) : base(previous, next) { }
    }

}
