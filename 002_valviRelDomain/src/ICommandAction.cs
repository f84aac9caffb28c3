using System;

namespace valviRel.Domain
{
    /// <summary>
    /// Key of a workflow command on the command stack; equal keys may merge into one undo step.
    /// </summary>
    public interface ICommandAction : IEquatable<ICommandAction>
    {
    }
}
