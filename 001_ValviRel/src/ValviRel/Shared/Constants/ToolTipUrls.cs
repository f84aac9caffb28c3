/*
 * Holds link constants as a general set followed by a group whose names start with S1. Because
 * they are const, their values are compiled into any assembly that references them, so changing
 * one requires rebuilding those assemblies.
 */
namespace valviRel.Shared.Constants
{
    public class ToolTipUrls
    {
        public const string Community = @"http://bit.ly/2RfGT79";

        public const string YouTube = @"http://bit.ly/2TLo7WS";

        public const string PracticeIndex = @"http://bit.ly/30J0RdC";

        public const string SenderIdPage = @"http://bit.ly/38rDJmj";

            public const string CustomTemplates = @"http://bit.ly/2GbBTKs";

        public const string Refer = @"http://bit.ly/2GdCdbv";

        public const string Pathways = @"http://bit.ly/2uhj9qa";

        public const string VideoConsult = @"http://bit.ly/3aGJcqE";

        public const string CoronavirusSurvey = @"http://bit.ly/2VTREi5";

        public const string CoronavirusMonitoring = "https://bit.ly/2xVtycO";

        public const string TwoWay = "https://bit.ly/2IYJPA5";

        public const string SmsAttachments = "https://bit.ly/2wnKMPC";

        public const string ShareWithSecondaryCare = "https://bit.ly/2Vcb6of";

        public const string S1Welcome = @"http://bit.ly/2vMxAn9";

        public const string S1Florey = @"http://bit.ly/3cDGO5w";

        public const string S1CustomTemplates = @"http://bit.ly/39xW5TG";

        public const string S1Support = @"http://bit.ly/2Imn092";
    }
}
