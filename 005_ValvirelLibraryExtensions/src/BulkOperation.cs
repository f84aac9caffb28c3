using System;
using System.Collections.Generic;

namespace Valvirel.Library.Extensions;

/// <summary>
/// Provides functionality to perform bulk operations and determine the result status of the operations.
/// </summary>
/// <remarks>
/// The BulkOperation class is designed to apply a specified operation across a collection of items and evaluate the outcome of each operation.
/// It aggregates the results to provide a comprehensive summary of the operations' success and failure status.
/// </remarks>
public static class BulkOperation
{
    /// <summary>
    /// Performs a bulk operation on a collection of items and returns the result.
    /// </summary>
    /// <typeparam name="T">The type of items in the collection.</typeparam>
    /// <param name="items">The collection of items to perform the operation on.</param>
    /// <param name="fnAction">The function to be applied to each item in the collection.</param>
    /// <returns>The result of the bulk operation, indicating the success or failure of the operations.</returns>
    public static BulkResult Perform<T>(IEnumerable<T> items, Func<T, bool> fnAction)
    {
        // With no items the loop never runs, so an empty sequence yields None rather than
        // AllSucceeded.
        var acc = BulkResult.None;
        
        // Every item is evaluated even after Mixed is reached, so fnAction runs once per item;
        // e.g. true, false, true gives AllSucceeded, then Mixed, then Mixed.
        foreach (var item in items)
            acc = fnAction(item) ? _OnSuccess(acc) : _OnFail(acc);

        return acc;
    }

    /// <summary>
    /// Folds one success into the running result; only None turns into AllSucceeded, and AllFailed
    /// becomes Mixed.
    /// </summary>
    private static BulkResult _OnSuccess(BulkResult current) =>
        current switch
        {
            BulkResult.None => BulkResult.AllSucceeded,
            BulkResult.Mixed => BulkResult.Mixed,
            BulkResult.AllSucceeded => BulkResult.AllSucceeded,
            BulkResult.AllFailed => BulkResult.Mixed,
            _ => throw new ArgumentOutOfRangeException()
        };

    /// <summary>
    /// Folds one failure into the running result; only None turns into AllFailed, and AllSucceeded
    /// becomes Mixed.
    /// </summary>
    private static BulkResult _OnFail(BulkResult current) =>
        current switch
        {
            BulkResult.None => BulkResult.AllFailed,
            BulkResult.Mixed => BulkResult.Mixed,
            BulkResult.AllSucceeded => BulkResult.Mixed,
            BulkResult.AllFailed => BulkResult.AllFailed,
            _ => throw new ArgumentOutOfRangeException()
        };

    /// <summary>
    /// Determines whether any success occurred in the bulk operation result.
    /// </summary>
    /// <param name="result">The result of the bulk operation.</param>
    /// <returns><c>true</c> if any success occurred; otherwise, <c>false</c>.</returns>
    public static bool AnySucceeded(this BulkResult result) => result is BulkResult.Mixed or BulkResult.AllSucceeded;

    /// <summary>
    /// Determines whether any failure occurred in the bulk operation result.
    /// </summary>
    /// <param name="result">The result of the bulk operation.</param>
    /// <returns><c>true</c> if any failure occurred; otherwise, <c>false</c>.</returns>
    public static bool AnyFailed(this BulkResult result) => result is BulkResult.Mixed or BulkResult.AllFailed;
    
    /// <summary>
    /// Combines multiple bulk operation results into a single result.
    /// </summary>
    /// <param name="results">The collection of bulk operation results to be combined.</param>
    /// <returns>The combined result of all bulk operations.</returns>
    public static BulkResult Combine(this IEnumerable<BulkResult> results)
    {
        var anySuccess = false;
        var anyFailed = false;

        // A None entry adds neither flag, so it leaves the outcome unchanged; AllSucceeded plus
        // None stays AllSucceeded.
        foreach (var result in results)
        {
            anySuccess |= result.AnySucceeded();
            anyFailed |= result.AnyFailed();

            // Mixed cannot change to anything else, so the loop stops early and the remaining
            // results are not enumerated.
            if (anySuccess && anyFailed)
                return BulkResult.Mixed;
        }

        // All entries being None, or an empty sequence, gives None here.
        return FromBools(anySuccess, anyFailed);
    }

    /// <summary>
    /// Converts boolean values indicating success and failure into a corresponding BulkResult enumeration value.
    /// </summary>
    /// <param name="anySuccess">Indicates if any part of the operation was successful.</param>
    /// <param name="anyFailed">Indicates if any part of the operation failed.</param>
    /// <returns>A BulkResult value representing the combined result of both inputs.</returns>
    public static BulkResult FromBools(bool anySuccess, bool anyFailed) => (anySuccess, anyFailed) switch
    {
        (true, true) => BulkResult.Mixed,
        (true, false) => BulkResult.AllSucceeded,
        (false, true) => BulkResult.AllFailed,
        _ => BulkResult.None
    };
}
