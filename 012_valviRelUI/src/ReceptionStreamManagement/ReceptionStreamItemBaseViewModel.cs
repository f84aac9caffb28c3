/*
 * Common base for reception stream items: subclasses supply the Id, title and mode, and the base
 * adds a DetailsVisible flag that ShowDetailsCommand turns on. Nothing in this class turns the
 * flag off again.
 */
namespace valviRel.UI.ReceptionStreamManagement
{
    using System.Windows.Input;
    using Valvirel.Library.Extensions;

    public abstract class ReceptionStreamItemBaseViewModel : ViewModelBase
    {
        private bool _detailsVisible;

        public abstract string Id { get; }
        public abstract string GetTitle();
        public abstract ReasonItemModelMode Mode { get; }

        protected ReceptionStreamItemBaseViewModel() => 
            ShowDetailsCommand = new RelayCommand(
                () => { DetailsVisible = true;}
            );

        public bool DetailsVisible
        {
            get => _detailsVisible;
            private set => SetProperty(ref _detailsVisible, value);
        }

        public ICommand ShowDetailsCommand { get; }
    }
}
