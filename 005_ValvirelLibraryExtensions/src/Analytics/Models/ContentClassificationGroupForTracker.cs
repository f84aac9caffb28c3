/*
 * Readonly record struct of four strings; as a value type it is copied on assignment and compares
 * equal field by field.
 */
namespace Valvirel.Library.Extensions.Analytics.Models;

public readonly record struct ContentClassificationGroupForTracker(string Market,
                                                                   string Region,
                                                                   string Pilot,
                                                                   string Specialty);
