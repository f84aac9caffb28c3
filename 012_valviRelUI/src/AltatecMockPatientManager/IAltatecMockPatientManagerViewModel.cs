/*
 * Exposes a loading flag and an immutable list of mock patient view models for binding.
 */
using System.Collections.Immutable;

namespace valviRel.UI.AltatecMockPatientManager
{
    public interface IAltatecMockPatientManagerViewModel
    {
        bool IsLoading { get; }

        ImmutableArray<MockPatientViewModel> Patients { get; }
    }
}
