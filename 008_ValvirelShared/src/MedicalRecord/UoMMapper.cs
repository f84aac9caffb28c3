/*
 * Converts between ALTATEC unit strings and UoM values; "degrees C" is the only spelling that
 * differs from a UoM symbol and is mapped in both directions.
 */
using System.Linq;
using Valvirel.Library.Extensions;
using JetBrains.Annotations;

namespace valviRel.Shared.MedicalRecord
{
    public static class UoMMapper
    {
        [CanBeNull]
        public static UoM GetUoMFromAltatec(string code)
        {
            if (string.IsNullOrEmpty(code))
                return null;

            if (code == "degrees C")
                return UoM.Celsius;

            // Unknown codes yield a new UoM rather than null; only null or empty input gives null.
            return UoM.GetAll().FirstOrDefault(x => x.Symbol == code) ?? UoM.CreateFromAltatec(code);
        }


        [CanBeNull]
        public static string ConvertToAltatec(UoM uom)
        {
            if (uom == null)
                return null;

            if (uom == UoM.Celsius)
                return "degrees C";

            if (!uom.Symbol.IsNullOrEmpty())
                return uom.Symbol;

            return null;
        }
    }
}
