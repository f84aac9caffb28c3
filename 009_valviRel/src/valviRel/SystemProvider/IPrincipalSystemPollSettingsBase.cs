/*
 * Base poll setting: the interval between patient polls.
 */
using System;
namespace valviRel.SystemProvider
{
    public interface IPrincipalSystemPollSettingsBase
    {
        TimeSpan PatientPollInterval { get; }
    }
}
