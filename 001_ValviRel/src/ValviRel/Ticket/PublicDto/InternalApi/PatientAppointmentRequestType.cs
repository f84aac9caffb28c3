namespace Valvirel.Ticket.PublicDto.InternalApi
{
    /// <summary>
    /// Type enum for when a patient is sending an appointment request to a clinician
    /// Also referred to as a NeedIntent
    /// </summary>
    public enum PatientAppointmentRequestType
    {
        /// <summary>
        /// Numeric values follow declaration order, so add new request kinds at the end.
        /// </summary>
        None,
        Reschedule,
        Cancel,
        GeneralEnquiry,
        /// Select flow (NHS App/self-book)
        CancelRequest,
        /// Select flow (NHS App/self-book)
        RebookRequest,
    }
}
