/*
 * Contract for gathering principal-system process information for analytics reporting.
 */
namespace valviRel.UI
{
    public interface IPrincipalSystemProcessDetector
    {
        PrincipalSystemProcessInfo DetectInfoForAnalytics();
    }
}
