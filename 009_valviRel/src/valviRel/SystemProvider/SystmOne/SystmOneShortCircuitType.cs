namespace valviRel.SystemProvider.SystmOne;

/// <summary>
/// A state of the SystmOne processes on this machine that makes a connection attempt pointless.
/// </summary>
public enum SystmOneShortCircuitType
{
    SystmOneNotOpen,
    SystmOneOtherUserHasOpen,
    SystmOneCannotConnectToCurrentInstance,
    SystmOneWaitingLogin
}
