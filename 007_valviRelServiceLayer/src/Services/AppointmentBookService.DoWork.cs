namespace valviRel.ServiceLayer.Services
{
    using System.Collections.Immutable;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using valviRel.Appointment.PublicDto;
    using Valvirel.Library.Extensions;
    using Desktop.Shared.Extensions;
    using Domain;
    using Serilog;
    using Shared.Classes;
    using BookingErrorType = valviRel.Appointment.PublicDto.SelfBookPatientBookingWorkResult.BookingErrorType;

    public partial class AppointmentBookService
    {
        /// <summary>
        /// Books the patient into the first of the offered slots that the principal system accepts
        /// and reports the outcome. An invalid job or an unmappable patient is not reported.
        /// </summary>
        protected override async Task<bool> _DoWork(OrganisationData orgData, SelfBookPatientBookingWork work)
        {
            using var _ = OperationLogContext.CreateLogContextForOperation(nameof(SelfBookPatientBookingWork))
                .Push(() => work.RequestId);

            if (!_IsValid(work))
            {
                Log.Error("AppointmentBookService: SelfBookPatientBookingWork has missing required fields");
                return false;
            }

            var patientIdentity = PatientIdentityMapper.MapToPatientId(work.Patient);
            if (patientIdentity is null)
            {
                Log.Error("AppointmentBookService: Cannot map from Web Patient identity to Chain Identity");
                return false;
            }

            var slots = (work.Appointments ?? ImmutableArray<BookableAppointment>.Empty).Select(_MapBookableAppointment).WhereNotNull().ToImmutableArray();
            var sw = Stopwatch.StartNew();
            BookableAppointmentSlot bookedSlot = null;
            var error = slots.IsEmpty ? "No bookable appointment in the request" : null;
            foreach (var slot in slots)
            {
                var result = _patientProvider.BookAppointment(orgData, patientIdentity, slot, work.BookingNote);
                if (result.Success)
                {
                    bookedSlot = slot;
                    break;
                }
                error = result.Error;
            }

            var isSuccess = bookedSlot != null;
            Log.Information("AppointmentBookService: Book Appointment: {success}. {patientIds} {error} {elapsedMilliseconds} ms",
                isSuccess, _LogDescribeTypes(patientIdentity), error, sw.ElapsedMilliseconds);
            SendAuditEvent("AppointmentBook", isSuccess, isSuccess ? null : error);

            await _apiClient.SendSelfBookPatientBookingWorkResult(new SelfBookPatientBookingWorkResult
            {
                ValviRelOrgId = orgData.OrgId,
                RequestId = work.RequestId,
                AppointmentId = bookedSlot?.AppointmentId,
                IsTerminalFailure = !isSuccess,
                Error = isSuccess ? BookingErrorType.None : _ToErrorType(slots.IsEmpty, error)
            });

            return isSuccess;
        }

        private BookingErrorType _ToErrorType(bool noSlots, string error)
        {
            if (noSlots)
                return BookingErrorType.InvalidIdError;
            if (_slotFailureMessages.Any(x => error?.Contains(x) == true))
                return BookingErrorType.SlotError;
            return _patientFailureMessages.Any(x => error?.Contains(x) == true) ? BookingErrorType.PatientError : BookingErrorType.Unknown;
        }
    }
}
