/*
 * Four-valued bulk outcome; None is the default (zero) value of the enum.
 */
namespace Valvirel.Library.Extensions;

public enum BulkResult { None, Mixed, AllSucceeded, AllFailed }
