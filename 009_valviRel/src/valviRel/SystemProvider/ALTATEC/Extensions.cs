using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.ALTATEC
{
    public static class Extensions
    {
        /// <summary>
        /// Some responses have int values declared as ints, others have it as strings
        /// This method lets us attempt to cast from object -> int?/ 
        /// </summary>
        public static int TryParseToInt(this object outcome, int defaultValue) =>
            outcome.TryCastStruct<int>()
            ?? (outcome as string).TryParseInt(defaultValue);
    }
}
