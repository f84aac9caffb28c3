namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// Where feedback comes from. It is converted to the portal's FeedbackType by member name when
    /// sent.
    /// </summary>
    public enum FeedbackType
    {
        None,
        Bug,
        FeedbackWindow,
        Change,
        ProductFeedback
    }
}
