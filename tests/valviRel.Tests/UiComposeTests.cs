using System.ComponentModel;
using System.Reactive.Linq;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.PatientServices;
using Valvirel.Library.Extensions;
using Xunit;

namespace valviRel.Tests
{
    public class UiComposeTests
    {
        // Message a patient: the patient's number is checked as a UK mobile for SMS, and
        // as an e-mail address once the delivery switches to e-mail.
        [Fact]
        public void PatientDetailsRejectANonMobileNumberAndCheckAnEmailAddressForEmailDelivery()
        {
            // The desktop schedulers observe on this thread's dispatcher, as on the UI thread.
            _ = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            var updates = 0;
            var details = new PatientAdviceDetailsViewModel(
                new valviRel.UI.DesktopSchedulerProvider(NoDelaySimulator.Instance),
                Observable.Never<IPatientDetails>(),
                "Jane",
                () => updates++,
                "Mobile",
                false,
                "Email",
                _ => { });
            IDataErrorInfo errors = details;

            details.MobileNumber = "0161 496 0000";
            Assert.Equal("Please enter a valid UK mobile number", errors[nameof(details.MobileNumber)]);
            details.MobileNumber = "07700 900123";
            Assert.Equal(string.Empty, errors[nameof(details.MobileNumber)]);
            Assert.Equal(2, updates);
            Assert.Equal(string.Empty, errors[nameof(details.FirstName)]);

            details.UpdateDeliveryMethod(PatientAdviceMessageDelivery.Email);
            Assert.True(details.EmailAddressVisible);
            Assert.Equal("Jane's email", details.Title);
            Assert.Equal("Please enter a valid email address", errors[nameof(details.EmailAddress)]);
        }
    }
}
