/*
 * Fills EmailContactMetadata with three fixed sentences for the usage, open-rate and response-rate
 * strings. The contact details view then has sample statistics to show at design time.
 */
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.DesignerViewModels
{
    public class EmailContactMetadataMock : EmailContactMetadata
    {
        public EmailContactMetadataMock() : base(usageString: "10 Solvelins sent to this contact in the past week from multiple practices",
                                          openRateString: "On average, messages are opened in less than a day",
                                          responseRateString: "On average, messages are responded to in 2 days")
        { }
    }
}
