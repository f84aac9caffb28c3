/*
 * Holds a parent value and a child value in an immutable pair. The non-generic Create lets the
 * compiler infer both type arguments from the call.
 */
namespace Valvirel.Library.Extensions
{
    public static class ParentChild
    {
        public static ParentChild<TParent, TChild> Create<TParent, TChild>(TParent parent, TChild child)
        {
            return new ParentChild<TParent, TChild>(parent, child);
        }
    }

    public class ParentChild<TParent, TChild>
    {
        public ParentChild(TParent parent, TChild child)
        {
            Parent = parent;
            Child = child;
        }

        public TParent Parent { get; }
        public TChild Child { get; }
    }
}
