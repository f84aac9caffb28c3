/*
 * Defines what makes clinical codes the same. MedicalCode holds a code, a scheme, a term and a
 * description id, and two codes are equal only when all four match. MedicalCodeIdentity keeps only
 * the code and scheme, for matching whatever the term says. CodedTerm groups codes and sorts them
 * when it is built, by scheme rank and then by code string, so its equality and hash can compare
 * codes position by position. MatchesOtherTerm looks instead for any code the two terms share.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using Valvirel.Library.Extensions;

namespace valviRel.Shared.MedicalRecord
{
    [DebuggerDisplay("{DebugDisplay}")]
    public class CodedTerm : IEquatable<CodedTerm>
    {
        public string DebugDisplay => string.Join(", ", Codes.Select(x => x.DebugDisplay));

        public bool Equals(CodedTerm other)
        {
            if (other == null) return false;
            // A length mismatch settles the result before any code is compared.
            if (other.Codes.Length != Codes.Length) return false;
            switch (Codes.Length)
            {
                // Two terms with no codes are equal.
                case 0:
                    return true;
                case 1:
                    return Codes[0].EqualsSafe(other.Codes[0]);
                default:
                    // This works because of the sort in the constructor: terms built from {A, B}
                    // and from {B, A} store the same order and so compare equal.
                    return Codes.SequenceEqualsByFunction(other.Codes, (a, b) => a.EqualsSafe(b));
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((CodedTerm) obj);
        }

        public override int GetHashCode()
        {            
            // Order-dependent fold. Two codes hashing to h1 and h2 give (h1 * 397) ^ h2. The
            // constructor sort keeps this consistent with Equals.
            return Codes.Aggregate(0, (agg, code) => (agg * 397) ^ code.GetHashCodeSafe());
        }

        public static bool operator ==(CodedTerm left, CodedTerm right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(CodedTerm left, CodedTerm right)
        {
            return !Equals(left, right);
        }

        public static CodedTerm Single(MedicalCode code)
        {
            return new CodedTerm(ImmutableArray.Create(code));
        }

        /// <summary>
        /// Sorting uses _SchemeOrder. A code whose scheme is not one of the seven listed throws
        /// ArgumentException once it is compared with another code.
        /// </summary>
        public CodedTerm(ImmutableArray<MedicalCode> codes)
        {
            //Ensure a consistently produced order
            Codes = codes.OrderBy(x => x, MedicalCodeComparer.Instance)
                .ToImmutableArray();
        }

        public ImmutableArray<MedicalCode> Codes { get; }

        public bool MatchesOtherTerm(CodedTerm term)
        {
            // True when at least one code appears in both terms, compared with EqualsSafe. If
            // either term is empty, the result is false.
            return Codes.Any(mc => term.Codes.Any(x => x.EqualsSafe(mc)));
        }

        private class MedicalCodeComparer : System.Collections.Generic.IComparer<MedicalCode>
        {
            private MedicalCodeComparer()
            {
            }
            
            public int Compare(MedicalCode x, MedicalCode y)
            {
                // MedicalCode overloads ==, so codes equal in value, and two nulls, compare as 0.
                if (x == y) return 0;
                // Null codes sort after all non-null codes.
                if (x == null || y == null) return x == null ? 1 : -1;
                
                var schemeComparison = _SchemeOrder(x.CodeScheme).CompareTo(_SchemeOrder(y.CodeScheme));
                if (schemeComparison != 0) return schemeComparison;
               
                // Runs only when schemes tie, so x.Code must not be null here. For example, two
                // SNOMED codes are ordered by their code strings.
                return x.Code.CompareTo(y.Code);
            }

            /// <summary>
            /// The rank is fixed and does not depend on the enum's numeric values. For example, a
            /// READV2 code always sorts before a CTV3 code, whatever the code strings are.
            /// </summary>
            private static int _SchemeOrder(Scheme scheme)
            {
                switch (scheme)
                {
                    case Scheme.SNOMED:
                        return 0;
                    case Scheme.READV2:
                        return 1;
                    case Scheme.ALTATEC:
                        return 2;
                    case Scheme.OTHER:
                        return 3;
                    case Scheme.CTV3:
                        return 4;
                    case Scheme.MULTILEX:
                        return 5;
                    case Scheme.DMD:
                        return 6;
                    default:
                        throw new ArgumentException("Invalid scheme: " + scheme.ToString(), nameof(scheme));
                }
            }

            public static System.Collections.Generic.IComparer<MedicalCode> Instance { get; } = new MedicalCodeComparer();
        }
    }

    
    [DebuggerDisplay("{DebugDisplay}")]
    public class MedicalCodeIdentity : IEquatable<MedicalCodeIdentity>
    {
        public string DebugDisplay => $"{Code} ({CodeScheme})";

        public bool Equals(MedicalCodeIdentity other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Code and scheme only. This matches the fields MedicalCode.MatchesIdentity checks.
            return string.Equals(Code, other.Code) && CodeScheme == other.CodeScheme;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((MedicalCodeIdentity) obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares. A null code contributes 0.
            return ((Code?.GetHashCode() ?? 0) * 397) ^ (int) CodeScheme;
        }

        public static bool operator ==(MedicalCodeIdentity left, MedicalCodeIdentity right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(MedicalCodeIdentity left, MedicalCodeIdentity right)
        {
            return !Equals(left, right);
        }

        public MedicalCodeIdentity(string code, Scheme codeScheme)
        {
            Code = code;
            CodeScheme = codeScheme;
        }

        public string Code { get; }
        public Scheme CodeScheme { get; }

        public MedicalCode ToMedicalCode(string term, string descriptionId)
        {
            return new MedicalCode(Code, CodeScheme, term, descriptionId);
        }
    }

    [DebuggerDisplay("{DebugDisplay}")]
    public class MedicalCode : IEquatable<MedicalCode>
    {
        public string DebugDisplay => $"{Code} ({CodeScheme}) - ({DescriptionId}) {Term}";

        public bool Equals(MedicalCode other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // All four fields take part. Two codes with the same code and scheme but different
            // terms are unequal here, yet they share one identity.
            return Code == other.Code && CodeScheme == other.CodeScheme && Term == other.Term && DescriptionId == other.DescriptionId;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((MedicalCode) obj);
        }

        public override int GetHashCode()
        {
            return (((((Code != null ? Code.GetHashCode() : 0) * 397) ^ (int) CodeScheme) * 397) ^ (Term != null ? Term.GetHashCode() : 0)) * 397 ^ (DescriptionId != null ? DescriptionId.GetHashCode() : 0);
        }

        public static bool operator ==(MedicalCode left, MedicalCode right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(MedicalCode left, MedicalCode right)
        {
            return !Equals(left, right);
        }

        public MedicalCode(string code, Scheme codeScheme, string term, string descriptionId = null)
        {
            Code = code;
            CodeScheme = codeScheme;
            Term = term;
            DescriptionId = descriptionId;
        }

        public string Code { get; }
        public Scheme CodeScheme { get; }
        public string Term { get; }
        public string DescriptionId { get; }

        public MedicalCodeIdentity ToIdentity()
        {
            return new MedicalCodeIdentity(Code, CodeScheme);
        }

        /// <summary>
        /// Checks code and scheme without allocating an identity. A null argument returns false.
        /// </summary>
        public bool MatchesIdentity(MedicalCodeIdentity code)
        {
            return code != null &&
                   CodeScheme == code.CodeScheme &&
                   Code == code.Code;
        }
    }
}
