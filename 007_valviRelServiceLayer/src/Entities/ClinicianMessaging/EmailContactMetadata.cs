namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// A contact's activity as sentences for the contact card ("No data yet" where unknown).
    /// </summary>
    public class EmailContactMetadata
    {
        public EmailContactMetadata(string usageString, string openRateString, string responseRateString)
        {
            MessagesSentToContact = usageString;
            OpenRate = openRateString;
            ResponseRate = responseRateString;
        }

        public string MessagesSentToContact { get; }
        public string OpenRate { get; }
        public string ResponseRate { get; }
    }
}
