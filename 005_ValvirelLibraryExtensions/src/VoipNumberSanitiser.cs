/*
 * Turns a dialled number into digits only, with a 44 prefix where it can. Input must be at least
 * three characters, made of digits and whitespace after an optional leading "+". UK mobiles go
 * through MobileNumberHelper; other numbers lose their whitespace and any leading "+", or have a
 * leading 0 replaced by 44.
 */
using System;
using System.Linq;

#nullable enable

namespace Valvirel.Library.Extensions
{
	public static class VoipNumberSanitiser
	{
		public static bool IsValidNumber(string? num)
		{
			return num != null
				&& num.Length >= 3
				&& num.ReplaceStart("+", "").All(c => char.IsNumber(c) || char.IsWhiteSpace(c));
		}

		public static string? SanitiseForVoipCall(string? raw)
		{
			if (!IsValidNumber(raw))
				return null;

			var converted = MobileNumberHelper.SanitiseUkMobileNumber(raw);
			if (converted.Success)
				// The leading + is dropped from the international prefix.
				return converted.Result.ReplaceStart("+44", "44");

			var digitsOnly = raw.WhereNot(char.IsWhiteSpace).CreateString();

			if (digitsOnly.StartsWith("+"))
				return digitsOnly.ReplaceStart("+", "");

			if (digitsOnly.StartsWith("0"))
				return digitsOnly.ReplaceStart("0", "44");

			return digitsOnly;
		}
	}
}
