using System.Collections.Immutable;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.UI;
using valviRel.UI.Guide.Altatec;
using Xunit;

namespace valviRel.Tests
{
    public class UiScreensTests
    {
        // Guides: the Altatec register step of the welcome guide.
        [Fact]
        public async Task ActivationRegisterSendsAFailureToTroubleshootingAndLocksTheStepOnSuccess()
        {
            var results = new[] { RegistrationResult.Failed(ImmutableArray.Create(RegistrationErrorType.AltatecNotRunning)), RegistrationResult.Success };
            var attempt = 0;
            (LocationType, int?, RegistrationResult)? troubleshooting = null;
            (LocationType, int?)? registered = null;
            var step = new ActivationRegisterViewModel(
                () => { },
                (location, cdb, result) => troubleshooting = (location, cdb, result),
                ImmutableArray.Create(LocationType.EnglandAndNI, LocationType.Wales),
                (location, cdb) => registered = (location, cdb),
                (location, cdb) => results[attempt++],
                LocationType.Wales,
                null,
                "Next");

            Assert.False(step.TryRegisterButton.Enabled);
            step.OrganisationId = 1234;
            Assert.True(step.TryRegisterButton.Enabled);

            var register = (AsyncRelayCommand)step.TryRegisterButton.Command;
            await register.ExecuteAsync(null);
            Assert.Equal((LocationType.Wales, (int?)1234, results[0]), troubleshooting);
            Assert.False(step.ShowNext);
            Assert.True(step.CanModify);

            await register.ExecuteAsync(null);
            Assert.True(step.ShowNext);
            Assert.False(step.CanModify);
            Assert.False(step.TryRegisterButton.Visible);

            step.NextCommand.Execute(null);
            Assert.Equal((LocationType.Wales, (int?)1234), registered);
        }
    }
}
