/*
 * Sends a partner API audit event keyed by a nullable cdb rather than by system name and national
 * code.
 */
using System;
using System.Collections.Immutable;
using static valviRel.GpClinicalSystem.PublicDto.ClientAuditData;

namespace valviRel.SystemProvider
{
    public interface IPartnerApiAuditor
    {
        void SendPartnerApiAuditEvent(int? cdb, string userIdentifier, string eventType, ImmutableArray<NameValuePair> eventParameters, bool isSuccess, string operationDetails, TimeSpan elapsed);
    }
}
