/*
 * Connection states, implicitly numbered from None = 0 in the order declared.
 */
namespace valviRel.Domain
{
    public enum ConnectionType
    {
        None,
        ConnectionStatus,
        Open,
        OpenWarning,
        NoLogin,
        Closed
    }
}
