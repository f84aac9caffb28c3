/*
 * Represents a unit of measure by its symbol string, with one static instance per known unit and
 * GetAll listing all sixteen. Equality and hashing use only Symbol, compared ordinally and
 * case-sensitively. So a unit built from an ALTATEC string such as "kg" equals Kilograms even
 * though it is a separate object. FromKnown and UoMMapper look units up in that list.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;

namespace valviRel.Shared.MedicalRecord
{
    [DebuggerDisplay("{Symbol}")]
    public class UoM : IEquatable<UoM>
    {
        public static UoM Percent { get; } = new UoM("%");
        public static UoM BloodPressure { get; } = new UoM("mmHg");
        /// <summary>
        /// The empty symbol stands for "no unit". UoMMapper.ConvertToAltatec writes it as null.
        /// </summary>
        public static UoM None { get; } = new UoM("");
        public static UoM Days { get; } = new UoM("days");
        public static UoM Months { get; } = new UoM("months");
        public static UoM Years { get; } = new UoM("years");
        public static UoM Celsius { get; } = new UoM("C");
        public static UoM BeatsPerMinute { get; } = new UoM("bpm");
        public static UoM BreathsPerMinute { get; } = new UoM("breaths/min");
        public static UoM RespirationsPerMinute { get; } = new UoM("resp/min");
        public static UoM PerMinute { get; } = new UoM("/minute");
        public static UoM Kilograms { get; } = new UoM("kg");
        public static UoM Metres { get; } = new UoM("m");
        public static UoM Centimetres { get; } = new UoM("cm");
        public static UoM Seconds { get; } = new UoM("seconds");
        public static UoM LitresPerMinute { get; } = new UoM("L/min");

        public bool Equals(UoM other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(Symbol, other.Symbol);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact runtime type, so an instance of a derived type never equals a
            // plain UoM.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((UoM)obj);
        }

        public override int GetHashCode()
        {
            // Hashes only the symbol to stay consistent with Equals; a null symbol hashes to 0.
            return Symbol?.GetHashCode() ?? 0;
        }

        public static bool operator ==(UoM left, UoM right)
        {
            // Uses object.Equals, which treats two nulls as equal and one null as unequal before
            // calling the virtual Equals, so comparing with null never throws.
            return Equals(left, right);
        }

        public static bool operator !=(UoM left, UoM right)
        {
            return !Equals(left, right);
        }

        public UoM(string symbol)
        {
            Symbol = symbol;
        }

        /// <summary>
        /// String representation of UoM.
        /// Do not construct directly, use other creation methods.
        /// </summary>
        public string Symbol { get; }

        public static UoM CreateFromAltatec(string symbol)
        {
            return new UoM(symbol);
        }

        /// <summary>
        /// Builds a new array on every call. All sixteen symbols are distinct, so a search by
        /// symbol finds at most one entry.
        /// </summary>
        public static ImmutableArray<UoM> GetAll()
        {
            return ImmutableArray.Create(
                None,
                Days,
                Months,
                Years,
                Celsius,
                Kilograms,
                Metres,
                Centimetres,
                BloodPressure,
                Percent,
                BeatsPerMinute,
                BreathsPerMinute,
                RespirationsPerMinute,
                PerMinute,
                Seconds,
                LitresPerMinute
            );
        }

        /// <summary>
        /// Returns null for a symbol not listed in GetAll. UoMMapper.GetUoMFromAltatec instead creates
        /// a new unit for such symbols.
        /// </summary>
        public static UoM FromKnown(string symbol)
        {
            return GetAll().FirstOrDefault(x => x.Symbol == symbol);
        }
    }
}
