/*
 * Wraps an enum value in a command object whose equality rests only on that value, so two wrappers
 * of the same value are equal and hash alike. The static class gives Wrap and Create shortcuts for
 * ConsultationStateCommandType.
 */
using System;

namespace valviRel.Domain
{
    public static class CommandAction
    {
        public static CommandAction<ConsultationStateCommandType> Wrap(this ConsultationStateCommandType item) => 
            Create(item);

        public static CommandAction<ConsultationStateCommandType> Create(ConsultationStateCommandType item) => 
            new CommandAction<ConsultationStateCommandType>(item);
    }

    public class CommandAction<TEnum> : ICommandAction, IEquatable<ICommandAction> where TEnum : struct
    {
        public bool Equals(ICommandAction other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            // A wrapper over a different enum type never matches, even when the underlying numbers
            // are equal.
            if (other is CommandAction<TEnum> executeAction)
                return Value.Equals(executeAction.Value);

            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requiring the exact runtime type keeps object.Equals symmetric when a subclass is
            // compared with its base.
            if (obj.GetType() != GetType()) return false;
            return Equals((ICommandAction) obj);
        }

        public override int GetHashCode() => Value.GetHashCode();

        /// <summary>
        /// Uses the static object.Equals, which handles null on either side before deferring to the
        /// override above.
        /// </summary>
        public static bool operator ==(CommandAction<TEnum> left, CommandAction<TEnum> right) => Equals(left, right);

        public static bool operator !=(CommandAction<TEnum> left, CommandAction<TEnum> right) => !Equals(left, right);

        public CommandAction(TEnum value) => Value = value;

        public TEnum Value { get; }
    }
}
