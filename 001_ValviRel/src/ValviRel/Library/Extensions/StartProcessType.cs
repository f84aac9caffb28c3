/*
 * Lists the results of trying to start a process: success, not started, or a failure reason, with
 * EnumDescription giving readable text for most members.
 */
namespace Valvirel.Library.Extensions
{
    public enum StartProcessType
    {
        None,
        Success,

        [EnumDescription("Failed UAC")] 
        FailedUAC,
        
        [EnumDescription("Could not find path")] 
        FailedFindPath,
        
        [EnumDescription("Unknown failure")] 
        FailedUnknown,

        [EnumDescription("Not started")]
        NotStarted,

        [EnumDescription("Disabled by app config")]
        Failure_DisabledByAppConfig,
    }
}
