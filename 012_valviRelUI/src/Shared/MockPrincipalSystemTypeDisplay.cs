/*
 * Holds shared display objects for just two PrincipalSystemType values, Altatec and Vision, in a
 * static immutable dictionary built during type initialisation. GetInstanceFor looks a type up in
 * it, All returns the stored instances as an array, and ToString shows the enum name.
 */
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.Shared
{
    public class MockPrincipalSystemTypeDisplay
    {
        private static readonly ImmutableDictionary<PrincipalSystemType, MockPrincipalSystemTypeDisplay> _all =
            ImmutableDictionary<PrincipalSystemType, MockPrincipalSystemTypeDisplay>.Empty
                .Add(PrincipalSystemType.Altatec, new MockPrincipalSystemTypeDisplay(PrincipalSystemType.Altatec))
                .Add(PrincipalSystemType.Vision, new MockPrincipalSystemTypeDisplay(PrincipalSystemType.Vision));

        private MockPrincipalSystemTypeDisplay(PrincipalSystemType principalSystemType)
        {
            PrincipalSystemType = principalSystemType;
        }

        public PrincipalSystemType PrincipalSystemType { get; }

        /// <summary>
        /// Returns the result of TryGet for types that have no entry, since only Altatec and Vision
        /// are registered.
        /// </summary>
        public static MockPrincipalSystemTypeDisplay GetInstanceFor(PrincipalSystemType type) =>
            _all.TryGet(type);

        /// <summary>
        /// A new array is built on each call; ImmutableDictionary promises no enumeration order, so
        /// the order of the two entries cannot be relied on.
        /// </summary>
        public static ImmutableArray<MockPrincipalSystemTypeDisplay> All => _all.Values.ToImmutableArray();

        public override string ToString() => PrincipalSystemType.ToString();
    }
}
