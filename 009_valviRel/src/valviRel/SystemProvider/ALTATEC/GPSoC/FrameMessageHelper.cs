/*
 * Sends patient frame messages through FrameMessaging, each tagged with a hash of the GPSoC
 * company id, and reads typed values back out of the replies. Each send is wrapped in
 * PerformSafe.PerformNoLog. A send returns null without calling FrameMessaging when no GPSoC
 * details are available to hash.
 */
using System.Diagnostics.CodeAnalysis;
using Valvirel.Library.Extensions;
using AlnoLor;

namespace valviRel.SystemProvider.ALTATEC.GPSoC
{
    public class FrameMessageHelper
    {
        private readonly IAltatecGPSoCCredentialsProvider _altatecGpSoCCredentials;

        public FrameMessageHelper(IAltatecGPSoCCredentialsProvider altatecGPSoCCredentials)
        {
            _altatecGpSoCCredentials = altatecGPSoCCredentials;
        }

        public PatientAPIMessage? GetPatientFrameMessage() => PerformSafe.PerformNoLog(() =>
        {
            var hash = _FrameMesssageHash();
            if (hash.IsNullOrEmpty()) return null;

            return FrameMessaging.Send(ApiMessageType.Patient, 8092, "2.1", hash);
        });

        public PatientAPIMessage? SwapPatient(int patientId) => PerformSafe.PerformNoLog(() =>
        {
            // Negative ids are rejected before any send; zero is still sent.
            if (patientId < 0) return null;

            var hash = _FrameMesssageHash();
            if (hash.IsNullOrEmpty()) return null;

            return FrameMessaging.Send(ApiMessageType.SwapPatient, 8092, patientId, "2.1", hash);
        });

        public PatientAPIMessage? RefreshPatient(int markStalePatientId, string? userDisplayName) => PerformSafe.PerformNoLog(() =>
        {
            var hash = _FrameMesssageHash();
            if (hash.IsNullOrEmpty()) return null;

            // A null display name is sent as an empty string.
            return FrameMessaging.Send(ApiMessageType.RefreshPatient, 8092, markStalePatientId, userDisplayName ?? "", "2.1", hash);
        });

        /// <summary>
        /// Null when the credentials provider returns no GPSoC details; otherwise the MD5Helper
        /// hash of the company id.
        /// </summary>
        private string? _FrameMesssageHash()
        {
            var gpSocDetails = _altatecGpSoCCredentials.GetGPSoCDetails();
            return gpSocDetails == null ? null : MD5Helper.InsecureHash(gpSocDetails.Value.CompanyId);
        }
    }

    public static class FrameMessageExtensions
    {
        /// <summary>
        /// Each of these reads returns null when the message, its parameters or the key is missing,
        /// or when the value cannot be parsed.
        /// </summary>
        public static int? GetPatientSystemId(this PatientAPIMessage? message) => message?.Parameters?.TryGet("PatientId")?.TryParseInt();

        public static int? GetPatientIdForRefresh(this PatientAPIMessage? message) => message?.Parameters?.TryGet("NewPatientId")?.TryParseInt();

        /// <summary>
        /// Reads the "Sucesful" parameter; a missing or unparsable value counts as false.
        /// </summary>
        public static bool GetWasSwapSuccess(this PatientAPIMessage? message) => message?.Parameters?.TryGet("Sucesful")?.TryParseBool() ?? false;
    }
}
