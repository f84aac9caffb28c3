namespace Valvirel.Library.Extensions
{
    /// <summary>
    /// Most recent state combined with the previous state
    /// useful for <see cref="IObservable{T}.Scan()"/> argument.
    /// </summary>
    /// <typeparam name="T">the observed type for states</typeparam>
    public interface IScanPair<out T>
    {
        /// <summary>
        /// Previous and Next share type T, which is covariant through out.
        /// </summary>
        T Previous { get; }

        T Next { get; }
    }
}
