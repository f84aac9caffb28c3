/*
 * Year, month and day components, convertible to a TimeSpan measured back from a given DateTime.
 */
using System;

namespace Valvirel.Library.Extensions
{
	public interface IDateSpan
	{
		int YearComponent { get; }
		int MonthComponent { get; }
		int DayComponent { get; }

		TimeSpan SpanBackFrom(DateTime time);

		string GetAgeDisplay();
	}
}
