namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// The clinical system connection state shown to the user; converted from the domain's by
    /// member name, so the names match.
    /// </summary>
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
