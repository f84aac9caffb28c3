/*
 * Unit is a value with a single shared instance: its only constructor is private, and equality is
 * by reference. The Create overloads ignore their arguments and return that instance, so a lambda
 * that must produce a value can throw its input away.
 */
using System;

namespace Valvirel.Library.Extensions
{
    // ReSharper disable once InconsistentNaming
    public class Unit : IEquatable<Unit>
    {
        public static Unit Instance { get; } = new Unit();
        public bool Equals(Unit other)
        {
            // With Instance the only object, reference equality makes any two non-null Units
            // equal.
            return ReferenceEquals(other, this);
        }

        public override bool Equals(object obj)
        {
            // Null check
            if (obj is null)
            {
                return false;
            }

            // Ref check - probably unnecessary but just in case
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // ReSharper disable once PossibleNullReferenceException
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((Unit) obj);
        }

        public override int GetHashCode()
        {
            // A constant hash is consistent because every non-null Unit is equal to every other.
            return 0;
        }

        public static bool operator ==(Unit left, Unit right)
        {
            // The static object.Equals gives true for two nulls, false for one null, and otherwise
            // calls the virtual Equals.
            return Equals(left, right);
        }

        public static bool operator !=(Unit left, Unit right)
        {
            return !Equals(left, right);
        }

        private Unit()
        {
        }

        /// <summary>
        /// Returns Instance for any argument, including null.
        /// </summary>
        public static Unit Create<T1>(T1 ignore1)
        {
            return Instance;
        }

        public static Unit Create2<T1, T2>(T1 ignore1, T2 ignore2)
        {
            return Instance;
        }

        public static Unit Create3<T1, T2, T3>(T1 ignore1, T2 ignore2, T3 ignore3)
        {
            return Instance;
        }

        public static Unit Create4<T1, T2, T3, T4>(T1 ignore1, T2 ignore2, T3 ignore3, T4 ignore4)
        {
            return Instance;
        }
    }
}
