/*
 * Formats, parses, validates and generates ten-digit NHS numbers. FromDisplay strips whitespace
 * and hyphens from display text, and GetNhsNumberValidity then checks the length, that every
 * character is a digit, and the mod-11 check digit computed by _CalculateChecksum.
 * GenerateSyntheticNhsNumber uses the same checksum to build numbers that start with 999.
 * IsWellKnownTestNhsNumber recognises those 999 numbers as well as a fixed set of test values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;

#nullable enable

namespace Valvirel.Library.Extensions
{
	public static class NhsNumberHelper
	{
		public enum NhsNumberValidity
		{
			InvalidLength,
			InvalidNonNumeric,
			InvalidCheckSum,
			Valid
		}

		private const string DefaultDivider = "-";

		[return: NotNullIfNotNull("nhs")]
		public static string? ToDisplay(string? nhs, string? divider = DefaultDivider)
		{
			// Only a string of exactly ten characters is split 3-3-4, so "1234567890" gives
			// "123-456-7890". Any other input, including null, comes back unchanged, and the
			// characters are not checked to be digits.
			if (nhs.IsNullOrEmpty() || nhs.Length != 10)
				return nhs;

			var NNN = nhs.Take(3).CreateString();
			var nnnn = nhs.Skip(3).Take(3).CreateString();
			var NNNN = nhs.Skip(6).CreateString();

			return NNN + divider + nnnn + divider + NNNN;
		}

		public static bool IsValidNhsNumberStructureFromDisplay(string? nhsNumber)
		{
			return FromDisplay(nhsNumber, true) != null;
		}

		/// <summary>
		/// Strips the value without validating it, so the check digit is ignored. The result passes
		/// only if it parses as a uint between 100000000 and 3112999999 inclusive.
		/// </summary>
		public static bool IsInChiNumericRange(string? nhsNumber)
		{
			return uint.TryParse(FromDisplay(nhsNumber, false), out var uintValue)
				&& uintValue <= 3112999999
				&& uintValue >= 100000000;
		}

		public static string? FromDisplay(string? nhs, bool mustBeValid = true)
		{
			// The length test runs on the raw text, before separators are removed. A shorter
			// number padded with spaces or hyphens can therefore pass it and be returned short
			// when mustBeValid is false.
			if (nhs == null || nhs.Length < 10)
				return null;

			var trimmed = Regex.Replace(nhs, @"\s+|-", "");

			// A number that has not been validated yet can be received
			// when mustBeValid is false.
			if (mustBeValid && !IsValidNhsNumberStructure(trimmed))
				return null;

			return trimmed;
		}

		[return: System.Diagnostics.CodeAnalysis.NotNullIfNotNull("nhs")]
		public static string? RedactNhsNumber(this string? nhs)
		{
			return nhs.RedactUpTo(3);
		}

		public static bool IsValidNhsNumberStructure([NotNullWhen(true)] string? nhsNumber)
		{
			return GetNhsNumberValidity(nhsNumber) == NhsNumberValidity.Valid;
		}

		public static NhsNumberValidity GetNhsNumberValidity(string? nhsNumber)
		{
			// Null also gives InvalidLength, because the null-conditional yields null, which is
			// not equal to 10.
			if (nhsNumber?.Length != 10)
			{
				return NhsNumberValidity.InvalidLength;
			}

			var digits = new List<int>();
			var nDigits = nhsNumber.Length - 1;

			for (var nx = 0; nx < nDigits; nx++)
			{
				var digit = nhsNumber[nx].TryParseInt();
				if (!digit.HasValue)
				{
					return NhsNumberValidity.InvalidNonNumeric;
				}

				digits.Add(digit.Value);
			}

			var checkDigit = nhsNumber[nDigits].TryParseInt();


			if (!checkDigit.HasValue)
			{
				return NhsNumberValidity.InvalidNonNumeric;
			}

			int calculatedCheckDigit = _CalculateChecksum(digits);

			if (checkDigit != calculatedCheckDigit)
			{
				return NhsNumberValidity.InvalidCheckSum;
			}

			return NhsNumberValidity.Valid;
		}

		public static bool IsWellKnownTestNhsNumber(this string? nhsNumber)
		{
			return nhsNumber != null && (_knownTestNhsNumbers.Contains(nhsNumber) || _IsSyntheticNumber(nhsNumber));
		}

		// Synthetic numbers start with 999.
		private static bool _IsSyntheticNumber(string nhsNumber)
		{
			return nhsNumber.StartsWith("999");
		}

		private static readonly Random _random = new Random();

		// Read more about the NHS Number structure here:
		// https://www.datadictionary.nhs.uk/data_dictionary/attributes/n/nhs/nhs_number_de.asp
		// Generate a valid NHS number starting with 999.
		public static string GenerateSyntheticNhsNumber()
		{
			ImmutableArray<int> digits;
			int checkDigit;
			// 10 is a reserved check digit and has to be skipped.
			do
			{
				// Nine digits: the 999 prefix plus six random ones. They are redrawn whenever the
				// checksum comes out as 10.
				digits = new[] { 9, 9, 9 }
					.Concat(Enumerable.Range(0, 6).Select(_ => _random.Next(0, 10)))
					.ToImmutableArray();

				checkDigit = _CalculateChecksum(digits);
			} while (checkDigit == 10);

			return string.Concat(digits) + checkDigit;
		}

		/// <summary>
		/// Weights the nine digits from 10 down to 2 and returns (11 - total mod 11) mod 11. For
		/// the digits 1 to 9 the total is 210, and 210 mod 11 is 1, so the result is 10; no single
		/// check digit can equal that, so such a number is always InvalidCheckSum. A total
		/// divisible by 11 gives 0.
		/// </summary>
		private static int _CalculateChecksum(IEnumerable<int> digits)
		{
			var total = digits
				.Select((digit, index) => digit * (11 - (index + 1)))
				.Sum();

			return (11 - (total % 11)) % 11;
		}

		// This list contains the known test NHS numbers.
		private static readonly ImmutableHashSet<string> _knownTestNhsNumbers = ImmutableHashSet.ToImmutableHashSet(
			new[]
			{
				"0000000000",
				"1111111111",
				"2222222222",
				"3333333333",
				"4444444444",
				"5555555555",
				"6666666666",
				"7777777777",
				"8888888888",
				"9999999999",
				"0123456789",
				"9876543210",
				"8000000008",
			}
		);
	}
}
