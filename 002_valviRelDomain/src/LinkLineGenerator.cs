/*
 * Supplies the link text placed in patient messages. With useExampleUrl false, each method returns
 * the shared placeholder phrase; with it true, it returns a fixed example address of the matching
 * kind, which the Florey validation uses when it counts message length.
 */
namespace valviRel.Domain
{
    public static class LinkLineGenerator
    {
        private const string _noExampleUrlText = "(link will autogenerate here)";

        public static string GenerateVideoConsultLinkText(bool useExampleUrl)
        {
            if (!useExampleUrl) return _noExampleUrlText;
            return "https://consult.example/v/p/3a2065ca-ef97-4b96-af2d-852ffd6bebcd";
        }

        public static string GenerateSelfBookLinkText(bool useExampleUrl)
        {
            if (!useExampleUrl) return _noExampleUrlText;
            return "https://portal.example/b/012345";
        }

        public static string GeneratePatientPortalLinkText(bool useExampleUrl)
        {
            if (!useExampleUrl) return _noExampleUrlText;
            return "https://portal.example/c/p-0123456789";
        }
    }
}
