/*
 * Defines success-or-failure result objects and an extension library for chaining them. The
 * `WrappedResult` static class builds results and threads a successful value through sync and
 * async steps. Its operations are map, and-then, or-else, inspect and unwrap. A failure skips each
 * later step and carries its Error and HelperText forward unchanged. `Result` holds the flag and
 * string error, `WrappedResult<T>` adds a value, and `Result<TError>` with `WrappedResult<T,
 * TError>` swap the string error for a nullable struct error.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Valvirel.Library.Extensions
{
    /// <summary>
    /// Success factories pass null error and helper text, which the `Result` constructor turns into
    /// empty strings.
    /// </summary>
    public static class WrappedResult
    {
        public static WrappedResult<T> Create<T>(T result) => new WrappedResult<T>(true, null, null, result);

        /// <summary>
        /// Wraps a struct value in a result of its nullable form, so a failed result of the same
        /// type can carry null.
        /// </summary>
        public static WrappedResult<T?> CreateStruct<T>(T result) where T : struct =>
            new WrappedResult<T?>(true, null, null, result);

        // ReSharper disable once InconsistentNaming
        public static WrappedResult<T, TError> CreateStruct<T, TError>(T result) where T : struct
            where TError : struct =>
            new WrappedResult<T, TError>(true, null, null, result);

        public static WrappedResult<T, TError> Create<T, TError>(T result) where TError : struct =>
            new WrappedResult<T, TError>(true, null, null, result);

        /// <summary>
        /// A failed result's value is default(T), which is null for reference types.
        /// </summary>
        public static WrappedResult<T> Fail<T>(string error, string? helperText = null) =>
            new WrappedResult<T>(false, error, helperText, default);

        // ReSharper disable once InconsistentNaming
        public static WrappedResult<T, TError> Fail<T, TError>(TError? error, string? helperText = null)
            where TError : struct =>
            new WrappedResult<T, TError>(false, error, helperText, default);

        /// <summary>
        /// Failed counterpart of `CreateStruct&lt;T&gt;`, whose value is null.
        /// </summary>
        public static WrappedResult<T?> FailStruct<T>(string error, string? helperText = null)
            where T : struct =>
            new WrappedResult<T?>(false, error, helperText, default);

        /// <summary>
        /// Unlike the other failures, this one carries a caller-chosen value next to the error.
        /// </summary>
        public static WrappedResult<T> FailStruct<T>(T failValue, string error, string? helperText = null)
            where T : struct =>
            new WrappedResult<T>(false, error, helperText, failValue);

        // ReSharper disable once InconsistentNaming
        public static WrappedResult<T, TError> FailStruct<T, TError>(TError error, string? helperText = null)
            where T : struct
            where TError : struct =>
            new WrappedResult<T, TError>(false, error, helperText, default);

        /// <summary>
        /// Only `fnMap` needs to succeed; on failure it is never called, and the error and helper
        /// text are copied into a result of the new type.
        /// </summary>
        public static WrappedResult<TOut> Map<TIn, TOut>(this WrappedResult<TIn> input,
            Func<TIn, TOut> fnMap)
            where TOut : class =>
            input.Success
                ? Create(fnMap(input.Result))
                : Fail<TOut>(input.Error, input.HelperText);

        /// <summary>
        /// On failure the value is dropped and error and helper text move to a nullable-typed
        /// failure.
        /// </summary>
        public static WrappedResult<T?> ToNullable<T>(this WrappedResult<T> input) where T : struct =>
            input.Success
                ? Create(input.Result.AsNullable())
                : FailStruct<T>(input.Error, input.HelperText);

        /// <summary>
        /// Runs the action only on success and drops the value, so the caller gets a plain
        /// `Result`.
        /// </summary>
        public static Result Map<TIn>(this WrappedResult<TIn> input, Action<TIn> fnMap)
            where TIn : class
        {
            if (input.Success)
            {
                fnMap(input.Result);
                return Result.Succeed();
            }

            return Result.Fail(input.Error, input.HelperText);
        }

        /// <summary>
        /// The continuation's own result is returned as is, so a failure it produces replaces the
        /// chain's outcome.
        /// </summary>
        public static async Task<WrappedResult<TOut>> AndThenAsync<TIn, TOut>(this WrappedResult<TIn> input,
            Func<TIn, Task<WrappedResult<TOut>>> fnAndThen)
            where TIn : class
            where TOut : class =>
            input.Success
                ? await fnAndThen(input.Result)
                : Fail<TOut>(input.Error, input.HelperText);

        public static WrappedResult<TOut> AndThen<TIn, TOut>(this WrappedResult<TIn> input,
            Func<TIn, WrappedResult<TOut>> fnAndThen)
            where TIn : class
            where TOut : class =>
            input.Success
                ? fnAndThen(input.Result)
                : Fail<TOut>(input.Error, input.HelperText);

        /// <summary>
        /// Awaits the pending result, then defers to the non-task overload, so tasks can be chained
        /// without awaiting in between.
        /// </summary>
        public static async Task<WrappedResult<TOut>> AndThenAsync<TIn, TOut>(
            this Task<WrappedResult<TIn>> inputTask,
            Func<TIn, Task<WrappedResult<TOut>>> fnAndThen)
            where TIn : class
            where TOut : class
        {
            var input = await inputTask;
            return await input.AndThenAsync(fnAndThen);
        }

        /// <summary>
        /// The opposite of and-then: a success passes through untouched, and only a failure runs
        /// `fnOrElse`, which gets the error string but not the helper text.
        /// </summary>
        public static async Task<WrappedResult<TIn>> OrElseAsync<TIn>(
            this WrappedResult<TIn> input,
            Func<string, Task<WrappedResult<TIn>>> fnOrElse)
            where TIn : class =>
            input.Success
                ? input
                : await fnOrElse(input.Error);

        // ReSharper disable once InconsistentNaming
        public static Task<WrappedResult<T>> WithRetryAsync<T>(
            this Func<Task<WrappedResult<T>>> fnTask,
            // ReSharper disable once InconsistentNaming
            uint times = 1) where T : class =>
            times == 0
                ? fnTask()
                : fnTask()
                    .OrElseAsync(_ => WithRetryAsync(fnTask, times - 1));

        /// <summary>
        /// `WithRetryAsync` chains through this overload: each failed attempt calls
        /// `WithRetryAsync` again with `times - 1`. It stops when `times` reaches 0, giving up to
        /// `times + 1` calls. With times = 2: attempt, then a retry at 1, then a final attempt at 0
        /// whose result is returned even if it failed.
        /// </summary>
        public static async Task<WrappedResult<TIn>> OrElseAsync<TIn>(
            this Task<WrappedResult<TIn>> inputTask,
            Func<string, Task<WrappedResult<TIn>>> fnOrElse)
            where TIn : class
        {
            var input = await inputTask;
            return await input.OrElseAsync(fnOrElse);
        }

        /// <summary>
        /// Lets a task of a value-less `Result` be followed by a step that produces a value.
        /// </summary>
        public static async Task<WrappedResult<TOut>> AndThenAsync<TOut>(this Task<Result> inputTask,
            Func<Task<WrappedResult<TOut>>> fnAndThen)
            where TOut : class
        {
            var input = await inputTask;
            return await input.AndThenAsync(fnAndThen);
        }

        /// <summary>
        /// Unlike `AndThenAsync`, the mapped value is always wrapped as a success; `fnMap` cannot
        /// report failure except by throwing.
        /// </summary>
        public static async Task<WrappedResult<TOut>> MapAsync<TIn, TOut>(this WrappedResult<TIn> input,
            Func<TIn, Task<TOut>> fnMap)
            where TIn : class
            where TOut : class =>
            input.Success
                ? Create(await fnMap(input.Result))
                : Fail<TOut>(input.Error, input.HelperText);

        public static async Task<WrappedResult<TOut>> MapAsync<TIn, TOut>(this Task<WrappedResult<TIn>> inputTask,
            Func<TIn, Task<TOut>> fnMap)
            where TIn : class
            where TOut : class
        {
            var input = await inputTask;
            return await input.MapAsync(fnMap);
        }

        /// <summary>
        /// Waits for a value-less `Result`, then builds a value only if it succeeded.
        /// </summary>
        public static async Task<WrappedResult<TOut>> MapAsync<TOut>(this Task<Result> inputTask,
            Func<Task<TOut>> fnMap)
            where TOut : class
        {
            var input = await inputTask;
            return await input.MapAsync(fnMap);
        }

        /// <summary>
        /// Async counterpart of the action `Map`: the task is awaited before success is reported.
        /// </summary>
        public static async Task<Result> MapAsync<TIn>(this WrappedResult<TIn> input, Func<TIn, Task> fnMap)
            where TIn : class
        {
            if (input.Success)
            {
                await fnMap(input.Result);
                return Result.Succeed();
            }

            return Result.Fail(input.Error, input.HelperText);
        }

        /// <summary>
        /// Lets the caller observe the error, for example to log it, and returns the same result
        /// object for further chaining.
        /// </summary>
        public static WrappedResult<TIn> InspectErr<TIn>(this WrappedResult<TIn> input, Action<string> fnAction)
            where TIn : class
        {
            if (!input.Success)
                fnAction(input.Error!);

            return input;
        }

        /// <summary>
        /// Task form of `InspectErr`: the action runs once the result arrives.
        /// </summary>
        public static async Task<WrappedResult<TIn>> InspectErr<TIn>(this Task<WrappedResult<TIn>> inputTask,
            Action<string> fnAction)
            where TIn : class =>
            (await inputTask).InspectErr(fnAction);

        /// <summary>
        /// `fnElse` is called only on failure, so a costly fallback is built only when needed.
        /// </summary>
        public static async Task<TIn?> UnwrapOrElse<TIn>(this Task<WrappedResult<TIn>> inputTask,
            Func<TIn?> fnElse)
            where TIn : class
        {
            var input = await inputTask;

            return !input.Success ? fnElse() : input.Result;
        }

        /// <summary>
        /// Unlike its neighbours this has no class constraint on `TIn`.
        /// </summary>
        public static async Task<TIn?> UnwrapOrElseAsync<TIn>(this Task<WrappedResult<TIn>> inputTask,
            Func<Task<TIn?>> fnElseTask)
        {
            var input = await inputTask;

            return !input.Success ? await fnElseTask() : input.Result;
        }

        /// <summary>
        /// Unwrap the value from a result Task.
        /// If the task fails, the provided value will be
        /// returned instead of null.
        /// </summary>
        /// <param name="inputTask">The Result Task</param>
        /// <param name="orDefault">Value to return if task fails.</param>
        /// <typeparam name="TIn">Nullable type</typeparam>
        /// <returns>Unwrapped value</returns>
        public static async Task<TIn?> UnwrapOr<TIn>(this Task<WrappedResult<TIn>> inputTask, TIn orDefault)
            where TIn : class
        {
            // On failure the stored default is ignored in favour of `orDefault`.
            var input = await inputTask;

            return !input.Success ? orDefault : input.Result;
        }

        /// <summary>
        /// Unwrap the value from a result Task.
        /// If the task fails, null will be returned.
        /// </summary>
        /// <param name="inputTask">The Result Task</param>
        /// <typeparam name="TIn">Nullable type</typeparam>
        /// <returns>Unwrapped value or null</returns>
        public static async Task<TIn?> UnwrapOrDefault<TIn>(this Task<WrappedResult<TIn>> inputTask)
            where TIn : class
            => UnwrapOrDefault(await inputTask);

        /// <summary>
        /// Unwrap the value, or alternatively generate a value in the case of failure.
        /// Useful patter where in the case of an error, a default value should be populated.
        /// </summary>
        /// <param name="input"></param>
        public static TIn UnwrapOrElse<TIn>(this WrappedResult<TIn> input, Func<string, string, TIn> orElse)
            where TIn : class
        {
            // The fallback receives both the error and the helper text, in that order, so it can
            // build a value from them.
            if (input.Success) return input.Result;

            return orElse(input.Error, input.HelperText);
        }

        /// <summary>
        /// Unwrap the value, or return null.
        /// Note, the signature requires the class to be nullable.
        /// Consider the `UnwrapOr` method where a value can be supplied instead of
        /// returns default.
        /// </summary>
        /// <param name="input"></param>
        /// <typeparam name="TIn"></typeparam>
        /// <returns></returns>
        public static TIn? UnwrapOrDefault<TIn>(this WrappedResult<TIn> input)
            where TIn : class
            => input.Success ? input.Result : null;

        /// <summary>
        /// Wraps an exception as the failure's error message, using `getExceptionMessage` when
        /// given and falling back to `e.Message`.
        /// </summary>
        public static WrappedResult<T> Exception<T>(T e, Func<T, string>? getExceptionMessage = null)
            where T : Exception
            => Fail<T>(getExceptionMessage?.Invoke(e) ?? e.Message);
    }


    /// <summary>
    /// The debugger shows `DebugDisplay` in place of the default object view.
    /// </summary>
    [DebuggerDisplay("{DebugDisplay}")]
    public class WrappedResult<T> : Result
    {
        /// <summary>
        /// Hides the base `Success` only to attach the attribute, which tells nullable analysis
        /// that `Result` is not null once `Success` is true.
        /// </summary>
        [MemberNotNullWhen(true, nameof(Result))]
        public new bool Success => base.Success;

        // ReSharper disable once MemberCanBeProtected.Global
        public T? Result { get; }
        
        /// <summary>
        /// Re-types a failure so it can be returned where a different value type is expected; the
        /// value is discarded.
        /// </summary>
        public WrappedResult<TOut> MapFail<TOut>() => WrappedResult.Fail<TOut>(Error, HelperText);
        public WrappedResult<TOut?> MapFailStruct<TOut>() where TOut : struct => WrappedResult.FailStruct<TOut>(Error, HelperText);
        /// <summary>
        /// A failure shows only its error, not its helper text.
        /// </summary>
        public string DebugDisplay => Success ? $"Success: {Result}" : $"Fail: {Error}";

        /// <summary>
        /// Public constructor, so callers can build any combination, including failure with a
        /// value.
        /// </summary>
        public WrappedResult(bool success, string? error, string? helperText, T? result) : base(success, error,
            helperText)
        {
            Result = result;
        }
    }

    /// <summary>
    /// Pairs a value with a struct error; on failure the value stays default unless given.
    /// </summary>
    public class WrappedResult<T, TError> : Result<TError> where TError : struct
    {
        public WrappedResult(bool success, TError? error, string? helperText, T? result) : base(success, error,
            helperText)
        {
            Result = result;
        }

        // ReSharper disable once MemberCanBeProtected.Global
        public T? Result { get; }
    }

    /// <summary>
    /// Base of the string-error results; after construction `Error` and `HelperText` are never
    /// null.
    /// </summary>
    public class Result
    {
        public bool Success { get; }

        // ReSharper disable InconsistentNaming
        public string Error { get; }
        public string HelperText { get; }

        protected Result(bool success, string? error, string? helperText)
        {
            Success = success;
            // Null error or helper text become empty strings, so consumers need no null checks.
            Error = error ?? string.Empty;
            HelperText = helperText ?? string.Empty;
        }

        /// <summary>
        /// The constructor is protected, so these factories are the way to build a plain `Result`.
        /// </summary>
        public static Result Fail(string error, string? helperText = null) => new Result(false, error, helperText);

        /// <summary>
        /// Shortcut to the struct-error result from the plain `Result` class.
        /// </summary>
        public static Result<TError> Fail<TError>(TError error, string? helperText = null)
            where TError : struct =>
            Result<TError>.Fail(error, helperText);

        public static Result Succeed() => new Result(true, null, null);

        public async Task<WrappedResult<TOut>> AndThenAsync<TOut>(Func<Task<WrappedResult<TOut>>> fnAndThen)
            where TOut : class =>
            Success
                ? await fnAndThen()
                : WrappedResult.Fail<TOut>(Error, HelperText);

        public async Task<WrappedResult<TOut>> MapAsync<TOut>(Func<Task<TOut>> fnMap)
            where TOut : class =>
            Success
                ? WrappedResult.Create(await fnMap())
                : WrappedResult.Fail<TOut>(Error, HelperText);

        /// <summary>
        /// Turns a string error into a struct error through `fnMapError`; a success becomes a
        /// success of the new error type.
        /// </summary>
        public Result<TOther> OrElse<TOther>(Func<string, TOther> fnMapError) where TOther : struct =>
            Success
                ? Result<TOther>.Create()
                : Fail(fnMapError(Error));
    }

    /// <summary>
    /// Same shape as `Result`, but the error is a nullable struct and stays null on success.
    /// </summary>
    public class Result<TError> where TError : struct
    {
        public bool Success { get; }
        public TError? Error { get; }
        public string HelperText { get; }

        /// <summary>
        /// Unlike `Result`, a null error is kept as null rather than replaced.
        /// </summary>
        protected Result(bool success, TError? error, string? helperText)
        {
            Success = success;
            Error = error;
            HelperText = helperText ?? string.Empty;
        }

        public static Result<TError> Fail(TError error, string? helperText = null) =>
            new Result<TError>(false, error, helperText);

        /// <summary>
        /// Success with no error and empty helper text.
        /// </summary>
        public static Result<TError> Create() => new Result<TError>(true, null, null);

        /// <summary>
        /// Maps one struct error type to another, attaching the given helper text. A success passes
        /// through as a success of the new type.
        /// </summary>
        public Result<TOther> OrElse<TOther>(Func<TError, TOther> fnMapError, string? helperText = null)
            where TOther : struct =>
            Success
                ? Result<TOther>.Create()
                : Result.Fail(fnMapError(Error!.Value), helperText);
    }
}
