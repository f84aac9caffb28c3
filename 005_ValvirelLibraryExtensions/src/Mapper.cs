/*
 * Casts an item to TDerived with 'as' and hands it to a mapping callback, sync or async; a null or
 * non-matching item reaches the callback as null.
 */
using System;
using System.Threading.Tasks;

namespace Valvirel.Library.Extensions
{
    public static class Mapper<TDerived> where TDerived : class
    {
        static public TMapped Map<TBase, TMapped>(TBase baseItem, Func<TDerived, TMapped> fnMap) where TBase : class 
            => fnMap(baseItem as TDerived);

		static public Task<TMapped> MapAsync<TBase, TMapped>
			(TBase baseItem, Func<TDerived, Task<TMapped>> fnMap) 
				where TBase : class 
					=> fnMap(baseItem as TDerived);
	}
}
