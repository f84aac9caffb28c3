/*
 * Breaks up URL-like text in a name. Null, or a value that is a single token with an @ and no
 * colon before it, is returned unchanged. Otherwise each "//" and any whitespace after it become
 * "// ", and then a space goes after a dot that is followed by two non-dot characters, so
 * "site.com" becomes "site. com".
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Text.RegularExpressions;

namespace Valvirel.Library.Extensions
{
	public static class NameDeUrlifier
	{
		private static readonly Regex
			_roughlyEmail = new Regex ("^([^\\s:]+@\\S+)$"),
			_doubleSlashes = new Regex ("//\\s*"),
			_missingSpace = new Regex ("(\\S+?)\\.([^\\s\\.]{2,}?)");

		private static readonly ImmutableArray<(Regex regex, MatchEvaluator transformer)> _transformers =
			new (Regex regex, MatchEvaluator transformer)[]
			{
				(_doubleSlashes,
					m => "// "),
				(_missingSpace,
					m => $"{m.Groups[1]}. {m.Groups[2]}"),
			}.ToImmutableArray();

		public static string SanitiseName (string rawName)
		{
			if (rawName == null || _roughlyEmail.IsMatch (rawName) )
				return rawName;

			return _transformers
				.Aggregate (rawName, (agg, reg) => reg.regex.Replace (agg, reg.transformer));
		}
	}
}
