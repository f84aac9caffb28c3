/*
 * Derives which messages to cancel from registration and death status.
 */
using valviRel.Shared.DTO;

namespace valviRel.Shared.MedicalRecord
{
    public class PatientRegistration
    {
        public static PatientRegistration Empty { get; } = new PatientRegistration(isRegistered: null, isDead: null);

        private readonly bool? _isRegistered;
        private readonly bool? _isDead;

        public PatientRegistration(bool? isRegistered, bool? isDead)
        {
            _isRegistered = isRegistered;
            _isDead = isDead;
        }

        /// <summary>
        /// Death wins: a true isDead gives All. Otherwise only an explicit false isRegistered gives
        /// FromPractice, so (false, null) gives FromPractice and Empty gives null.
        /// </summary>
        public CancelMessagesType? GetCancelType() => _isDead.GetValueOrDefault() 
            ? CancelMessagesType.All
            :  _isRegistered == false ? CancelMessagesType.FromPractice : null;
    }
}
