/*
 * Maps an optional value through a function only when it is present, otherwise yielding a supplied
 * default; overloads cover nullable structs and reference types as source and result, and
 * task-returning variants wrap the default in a completed task so either branch can be awaited.
 */
using System;
using System.Threading.Tasks;

namespace Valvirel.Library.Extensions
{
	public static class NullableExtensions
	{
		static public TB? GetValueOrDefault<TA, TB>(this TA? source, Func<TA, TB> pure, TB? defaultValue) 
			where TA : struct 
			where TB : struct 
				=> !source.HasValue 
					? defaultValue 
					: pure(source.Value);

		static public TB GetValueOrDefault<TA, TB>(this TA source, Func<TA, TB> pure, TB defaultValue) 
			where TA : class 
			where TB : class
				=> source == null 
					? defaultValue 
					: pure(source);

		static public TB GetValueOrDefault<TA, TB>(this TA? source, Func<TA, TB> pure, TB defaultValue = null) 
			where TA : struct 
			where TB : class
				=> !source.HasValue 
					? defaultValue 
					: pure(source.Value);

		static public Task<TB> GetValueOrDefault<TA, TB>(this TA? source, Func<TA, Task<TB>> pure, TB defaultValue = null) 
			where TA : struct
			where TB : class
				=> !source.HasValue
					? Task.FromResult<TB>(defaultValue)
					: pure(source.Value);

		/// <summary>
		/// Unlike the Task&lt;TB&gt; overloads this one is async, so the awaited TB can be lifted
		/// into TB?; a missing source yields null unless a default is given.
		/// </summary>
		static public async Task<TB?> GetValueOrDefaultStruct<TA, TB>(this TA? source, Func<TA, Task<TB>> pure, TB? defaultValue = default(TB?))
			where TA : struct
			where TB : struct
		{
			if (!source.HasValue) return defaultValue;

			var result = await pure(source.Value);
			return result;
		}

		static public Task<TB> GetValueOrExplicitDefault<TA, TB>(this TA source, Func<TA, Task<TB>> pure, TB defaultValue)
			where TA : class
				=> source == null
					? Task.FromResult<TB>(defaultValue)
					: pure(source);

		/// <summary>
		/// default(TB) is null under the class constraint, so a null source yields a completed task
		/// of null.
		/// </summary>
		static public Task<TB> MapNullable<TA, TB>(this TA source, Func<TA, Task<TB>> pure)
			where TA : class
			where TB : class
				=> GetValueOrExplicitDefault<TA, TB>(source, pure, defaultValue: default(TB));
	}
}
