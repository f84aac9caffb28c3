/*
 * Packages the result of closing self-book setup as one read-only value. The constructor assigns
 * each argument to a matching get-only property without any checks, so callers read every chosen
 * setting from a single object.
 */
using System.Collections.Immutable;
using Valvirel.PatientMessaging.PublicDto;
using static Valvirel.PatientMessaging.PublicDto.PatientSelfBookRequest;

namespace valviRel.UI.MessagePatient
{
  /// <summary>
  /// Because this is a struct, default(SelfBookSetupCloseResponse) gives Succeed false, null
  /// strings and nullables, and a zero AvailabilityPeriod.
  /// </summary>
  public struct SelfBookSetupCloseResponse
  {
    public SelfBookSetupCloseResponse(
      bool succeed,
      SelfBookRequestType? appointmentType,
      string chosenSlotType,
      bool? isSpecificClinicianPatientChoiceEnabled,
      ImmutableArray<int>? clinicianGroupIds,
      ImmutableArray<ImmutableArray<string>>? clinicianNames,
      string targetOdsCode,
      string targetOdsName,
      System.TimeSpan availabilityPeriod,
      int? linkExpiryInDays)
    {
      Succeed = succeed;
      AppointmentType = appointmentType;
      ChosenSlotType = chosenSlotType;
      IsSpecificClinicianPatientChoiceEnabled = isSpecificClinicianPatientChoiceEnabled;
      ClinicianGroupIds = clinicianGroupIds;
      ClinicianNames = clinicianNames;
      TargetOdsCode = targetOdsCode;
      TargetOdsName = targetOdsName;
      AvailabilityPeriod = availabilityPeriod;
      LinkExpiryInDays = linkExpiryInDays;
    }

    public bool Succeed { get; }
    public SelfBookRequestType? AppointmentType { get; }
    public string ChosenSlotType { get; }
    public bool? IsSpecificClinicianPatientChoiceEnabled { get; }
    /// <summary>
    /// Null here means no value was supplied, which is different from a present but empty array.
    /// </summary>
    public ImmutableArray<int>? ClinicianGroupIds { get; }
    public ImmutableArray<ImmutableArray<string>>? ClinicianNames { get; }
    public string TargetOdsCode { get; }
    public string TargetOdsName { get; }
    public System.TimeSpan AvailabilityPeriod { get; }
    /// <summary>
    /// Null leaves the expiry unspecified, unlike AvailabilityPeriod, which is non-nullable and so
    /// always holds a span.
    /// </summary>
    public int? LinkExpiryInDays { get; }
  }
}
