namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// A Florey questionnaire that can be sent to a patient. The availability state is converted
    /// from the domain's by member name.
    /// </summary>
    public class FloreyTemplate
    {
        public enum FloreyAvailabilityState
        {
            None,
            FreeAvailable,
            PaywallAvailable,
            PaywallBlocked,
            FreeComingSoon,
            PaywallComingSoon,
            ValviRelPlusAvailable,
            ValviRelPlusBlocked,
            ValviRelPlusComingSoon,
            NotAvailable,
            PlusUpgradeRequired,
            PlusUpgradeRequiredAndTierTwoVisitRequired,
            Version2NotAvailableOnClinicalCatalogue
        }

        public FloreyTemplate(string id, string title, MessageTemplatePath path, FloreyAvailabilityState availability,
            MessageTemplate.MessageTemplateSource source, string defaultAssigneeId)
        {
            Id = id;
            Title = title;
            Path = path;
            Availability = availability;
            Source = source;
            DefaultAssigneeId = defaultAssigneeId;
        }

        public string Id { get; }
        public string Title { get; }
        public MessageTemplatePath Path { get; }
        public FloreyAvailabilityState Availability { get; }
        public MessageTemplate.MessageTemplateSource Source { get; }
        public string DefaultAssigneeId { get; }
    }
}
