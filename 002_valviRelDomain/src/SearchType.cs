/*
 * Patient search styles a provider supports, where None, being 0, is the default.
 */
namespace valviRel.Domain
{
    public enum SearchType
    {
        None,
        QueryString,
        Structured,
        Pds
    }
}
