using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using NameValuePair = valviRel.GpClinicalSystem.PublicDto.ClientAuditData.NameValuePair;

namespace valviRel.SystemProvider
{
    /// <summary>
    /// The audit event a clinical-system call sends: its event type (the method's name) and its
    /// parameters. NoAudit has no event type, so nothing is sent for it. Parameters given as null
    /// (CreateIfHasValue with no value) are left out.
    /// </summary>
    public class AuditMethod
    {
        public static AuditMethod NoAudit { get; } = new AuditMethod(null, ImmutableArray<NameValuePair>.Empty);

        public static AuditMethod Create(MethodName method, params NameValuePair[] parameters) => Create(method.ToString(), parameters);

        public static AuditMethod Create(string eventType, params NameValuePair[] parameters) =>
            new AuditMethod(eventType, parameters.FilterNotNullImmutableArray());

        private AuditMethod(string eventType, ImmutableArray<NameValuePair> parameters)
        {
            EventType = eventType;
            Parameters = parameters;
        }

        public string EventType { get; }
        public ImmutableArray<NameValuePair> Parameters { get; }
    }
}

namespace valviRel.SystemProvider
{
    /// <summary>
    /// Who an audited clinical-system call ran for (user and organisation, either may be null) and
    /// what it audits.
    /// </summary>
    public class AuditParams
    {
        public AuditParams(valviRel.Domain.IPrincipalSystemUser user, valviRel.Domain.IPrincipalSystemOrganisation organisation, AuditMethod method)
        {
            User = user;
            Organisation = organisation;
            Method = method;
        }

        public valviRel.Domain.IPrincipalSystemUser User { get; }
        public valviRel.Domain.IPrincipalSystemOrganisation Organisation { get; }
        public AuditMethod Method { get; }
    }
}
