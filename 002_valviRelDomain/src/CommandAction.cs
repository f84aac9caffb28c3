namespace valviRel.Domain
{
    /// <summary>
    /// Helpers that wrap a consultation state command in a CommandAction.
    /// </summary>
    public static class CommandAction
    {
        public static CommandAction<ConsultationStateCommandType> Wrap(this ConsultationStateCommandType item) => 
            Create(item);

        public static CommandAction<ConsultationStateCommandType> Create(ConsultationStateCommandType item) => 
            new CommandAction<ConsultationStateCommandType>(item);
    }
}
