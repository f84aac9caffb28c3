/*
 * How patient search works for the current clinical system.
 */
namespace valviRel.ServiceLayer.Entities
{
    public enum SearchType
    {
        UnknownClinicalSystem,
        NoSearchSupported,
        QueryString,
        Structured,
        Pds
    }
}
