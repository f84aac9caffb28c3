/*
 * One const holding the address of the NHS ODS data search site.
 */
namespace valviRel.Shared.Constants;

public static class NhsUrls
{
    public const string ODSSearchPage = "https://www.odsdatasearchandexport.nhs.uk/";
}
