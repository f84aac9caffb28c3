/*
 * Acronyms for names and addresses, including a form with an opening bracket.
 */
using System.Collections.Immutable;

namespace valviRel.Shared.Constants
{
	public class NhsAcronyms
	{
		public static ImmutableArray<string> NameAndAddressAcronyms =
			ImmutableArray.Create("NHS", "CCG", "PCN", "T/A", "OOH", "A&E", "(NHS");
	}
}
