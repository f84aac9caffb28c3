/*
 * Inbound payloads for self-booking settings. The top-level configuration holds the appointment
 * type, slot type, optional specific-clinician groups, an optional cross-organisation target, and
 * an optional availability window. All properties are settable, so a serializer can fill them.
 */
using System;
using System.Collections.Immutable;
using Valvirel.PatientMessaging.PublicDto;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound
{
    public class MutateSelfBookConfigurationCrossOrgBooking
    {
        public string TargetOdsCode { get; set; }

        public string TargetOdsName { get; set; }           
    }

    public class MutateSelfBookConfigurationSpecificClinician
    {
        public int ClinicianGroupId { get; set; }

        /// <summary>
        /// The default ImmutableArray is uninitialised, so reading it throws when the payload
        /// leaves it out.
        /// </summary>
        public ImmutableArray<string> ClinicianNames { get; set; }
    }

    public class MutateSelfBookConfiguration
    {
        public bool ValidationSuccess { get; set; }

        public PatientSelfBookRequest.SelfBookRequestType AppointmentType { get; set; }

        public string SlotType { get; set; }

        public ImmutableList<MutateSelfBookConfigurationSpecificClinician> SpecificClinician { get; set; }

        public MutateSelfBookConfigurationCrossOrgBooking CrossOrgBooking { get; set; }

        /// <summary>
        /// Null means the payload set no availability period.
        /// </summary>
        public TimeSpan? AvailabilityPeriod { get; set; }
    }
}
