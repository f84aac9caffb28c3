/*
 * Calls only one of two functions, chosen by state, and returns its result.
 */
using System;

namespace Valvirel.Library.Extensions
{
	public static class Ternary
	{
		public static T Invoke<T>(bool state, Func<T> fnIfTrue, Func<T> fnIsFalse)
		{
			if (!state)
			{
				return fnIsFalse();
			}
			return fnIfTrue();
		}
	}
}
