using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Valvirel.Library.Extensions
{
	public static class PhoneNumberObfuscator
	{
		private const int _fixedStartOffset = 10;

		/// <summary>
		/// Each digit is XORed with a seed value drawn from the user id and then offset by 10,
		/// producing two or more output digits per input digit.
		/// </summary>
		public static (bool, string) Obfuscate(string phoneNumber, string appUserId)
		{
			if (phoneNumber.IsNullOrEmpty() || appUserId.IsNullOrEmpty())
				return (false, null);

			var digits = phoneNumber
				.ToImmutableArray(c => c.ToString().TryParseInt());

			if (digits.Any(x => x == null))
				return (false, null);

			// The same user id must be used to reverse the result, since the seed is derived from
			// it.
			var seed = _GetSeedDigits(appUserId);

			var obfuscated = digits
				.Select(x => x.Value)
				.Select((n, nx) => _fixedStartOffset + (n ^ _IndexRotate(seed, nx)));

			return (true, _ToString(obfuscated));
		}

		public static (bool, string) DeObfuscate(string code, string appUserId)
		{
			if (code.IsNullOrEmpty() || appUserId.IsNullOrEmpty())
				return (false, null);

			if (code.Length % 2 != 0)
				return (false, null);

			var digits = code
			   .ToImmutableArray(c => c.ToString().TryParseInt());

			if (digits.Any(x => x == null))
				return (false, null);

			var seed = _GetSeedDigits(appUserId);

			var deObfuscated = Enumerable
				.Range(0, digits.Length / 2)
				.Select(x => (digits[x * 2].Value * _fixedStartOffset) + digits[(x * 2) + 1].Value)
				.Select(n => n - _fixedStartOffset)
				.Select((n, nx) => n ^ _IndexRotate(seed, nx));

			return (true, _ToString(deObfuscated));
		}

		private static string _ToString(IEnumerable<int> numbers)
		{
			return numbers.Select(n => n.ToString()).ToJoinedString();
		}

		private static int _IndexRotate(ImmutableArray<int> seed, int nx)
		{
			return seed[nx % seed.Length];
		}

		private static ImmutableArray<int> _GetSeedDigits(string appUserId)
		{
			// Each character code is reduced modulo 80, so seed values fall between 0 and 79.
			return appUserId.ToImmutableArray(c => c % 80);
		}
	}
}
