namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// Whether the shingles vaccine prompt is shown for a patient. Control is the trial's control
    /// group: eligible, but shown nothing.
    /// </summary>
    public sealed class BehaviourChangeState
    {
        public static BehaviourChangeState Show { get; } = new BehaviourChangeState(true, "Invite to shingles vaccine");
        public static BehaviourChangeState NoShow { get; } = new BehaviourChangeState(false, null);
        public static BehaviourChangeState Control { get; } = new BehaviourChangeState(false, null);

        private BehaviourChangeState(bool showShingles, string displayText)
        {
            ShowShingles = showShingles;
            DisplayText = displayText;
        }

        public bool ShowShingles { get; }
        public string DisplayText { get; }
    }
}
