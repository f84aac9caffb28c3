// Stand-in for the WinRT Windows.Graphics.Imaging and Windows.Globalization APIs
// (Microsoft.Windows.SDK.Contracts is not served here). The decoder hands on to WPF's own
// image decoders; the bitmap keeps the decoded frame.
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging
{
    /// <summary>A decoded bitmap.</summary>
    public sealed class SoftwareBitmap
    {
        internal SoftwareBitmap(BitmapSource source) => Source = source;

        internal BitmapSource Source { get; }

        public int PixelWidth => Source.PixelWidth;

        public int PixelHeight => Source.PixelHeight;
    }

    public sealed class BitmapDecoder
    {
        private readonly System.Windows.Media.Imaging.BitmapDecoder _decoder;

        private BitmapDecoder(System.Windows.Media.Imaging.BitmapDecoder decoder) => _decoder = decoder;

        /// <summary>Decodes the encoded image (PNG, JPEG, BMP ...) the stream holds, from its start.</summary>
        public static Task<BitmapDecoder> CreateAsync(IRandomAccessStream stream) =>
            Task.Run(() =>
            {
                stream.Stream.Seek(0, SeekOrigin.Begin);
                var decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(stream.Stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                return new BitmapDecoder(decoder);
            });

        public Task<SoftwareBitmap> GetSoftwareBitmapAsync()
        {
            var frame = _decoder.Frames[0];
            frame.Freeze();
            return Task.FromResult(new SoftwareBitmap(frame));
        }
    }
}

namespace Windows.Globalization
{
    /// <summary>A language, named by its BCP-47 tag.</summary>
    public sealed class Language
    {
        public Language(string languageTag) => LanguageTag = languageTag;

        public string LanguageTag { get; }
    }
}
