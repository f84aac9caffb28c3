using System.ComponentModel.DataAnnotations;
using System.Linq;
using valviRel.UI;
using valviRel.UI.Login;
using Xunit;

namespace valviRel.Tests
{
    public class UiBaseTests
    {
        [Fact]
        public void EmailInputRefusesEmptyAndMalformedAddressesAndContinuesWithAValidOne()
        {
            string continuedWith = null;
            var input = new EmailInputViewModel(null, email => continuedWith = email);

            input.ContinueCommand.Execute(null);
            Assert.Equal(EmailInputViewModel.EmptyEmailMessage, input.ErrorMessage);

            input.Email = "clinician@";
            input.ContinueCommand.Execute(null);
            Assert.Equal(EmailInputViewModel.InvalidEmailMessage, input.ErrorMessage);
            Assert.Null(continuedWith);

            input.Email = " clinician@clinic.example ";
            input.ContinueCommand.Execute(null);
            Assert.Null(input.ErrorMessage);
            Assert.Equal("clinician@clinic.example", continuedWith);
        }

        private class Named : ValidatableBindableBase
        {
            private string _name;

            [Required(ErrorMessage = "A name is needed")]
            public string Name { get => _name; set => SetProperty(ref _name, value); }
        }

        [Fact]
        public void ValidatableBindableBaseReportsAndClearsErrors()
        {
            var named = new Named();
            var changed = 0;
            named.ErrorsChanged += (_, __) => changed++;

            named.Name = "";
            Assert.True(named.HasErrors);
            Assert.Equal(new[] { "A name is needed" }, named.GetErrors(nameof(Named.Name)).Cast<string>());

            named.Name = "Ada";
            Assert.False(named.HasErrors);
            Assert.Null(named.GetErrors(nameof(Named.Name)));
            Assert.Equal(2, changed);
        }

        [Fact]
        public void RelayCommandCanExecuteFollowsItsPredicateElseItsAction()
        {
            var allowed = false;
            var command = new RelayCommand(() => { }, () => allowed);
            Assert.False(command.CanExecute(null));
            allowed = true;
            Assert.True(command.CanExecute(null));

            Assert.True(new RelayCommand(() => { }).CanExecute(null));
            Assert.False(new RelayCommand(null).CanExecute(null));
        }
    }
}
