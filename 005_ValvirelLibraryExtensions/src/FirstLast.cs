/*
 * Two-valued end selector; First is the enum's default (zero) value.
 */
namespace Valvirel.Library.Extensions;

public enum FirstLast
{
	First,
	Last
}
