// Stand-in for the WinRT Windows.* APIs (Microsoft.Windows.SDK.Contracts is not served here):
// the in-memory stream the screen grab hands to the bitmap decoder, and the AsStream bridge
// (System.Runtime.WindowsRuntime) that lets a .NET Stream write into it.
using System.IO;

namespace Windows.Storage.Streams
{
    public interface IRandomAccessStream : System.IDisposable
    {
        Stream Stream { get; }
    }

    /// <summary>A random-access stream held in memory.</summary>
    public sealed class InMemoryRandomAccessStream : IRandomAccessStream
    {
        public Stream Stream { get; } = new MemoryStream();

        public void Dispose() => Stream.Dispose();
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        public static Stream AsStream(this global::Windows.Storage.Streams.IRandomAccessStream windowsRuntimeStream) => windowsRuntimeStream.Stream;
    }
}
