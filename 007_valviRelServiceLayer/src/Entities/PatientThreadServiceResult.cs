namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// The outcome of a thread action: whether any local items were changed (and so a server call
    /// was made), and whether the server accepted it.
    /// </summary>
    public sealed class PatientThreadServiceResult
    {
        public static PatientThreadServiceResult NoneChanged { get; } = new PatientThreadServiceResult(false, false);

        public static PatientThreadServiceResult FromServerResult(bool serverSuccess) => new PatientThreadServiceResult(true, serverSuccess);

        private PatientThreadServiceResult(bool anyChangedItems, bool serverSuccess)
        {
            AnyChangedItems = anyChangedItems;
            ServerSuccess = serverSuccess;
        }

        public bool AnyChangedItems { get; }
        public bool ServerSuccess { get; }
        public bool AnyChangedItemsServerFailed => AnyChangedItems && !ServerSuccess;
    }
}
