/*
 * Sort direction; Ascending is the enum's default (zero) value.
 */
namespace Valvirel.Library.Extensions
{
	public enum OrderType { Ascending, Descending }
}
