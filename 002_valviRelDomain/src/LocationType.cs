/*
 * Where the application is located, with None and Development alongside the named regions.
 */
namespace valviRel.Domain
{
    public enum LocationType
    {None, Development, EnglandAndNI, Wales, Jersey}
}
