/*
 * Creates one IWorkflowModel for the ISessionKey passed in.
 */
using System.Collections.Immutable;

using Valvirel.Library.Extensions;

using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;

namespace valviRel.Domain
{
    public interface IWorkflowModelFactory
    {
        IWorkflowModel Create(ISessionKey sessionKey);
    }
}
