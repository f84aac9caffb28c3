/*
 * Connection lifecycle states that hub clients report and observe.
 */
namespace valviRel.ServiceLayer.Entities
{
    public enum HubConnectionState
    {
        Uninitialised,
        Starting,
        Closed,
        Open
    }
}
