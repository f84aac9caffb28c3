// Stand-in for the WinRT Windows.Media.Ocr API (Microsoft.Windows.SDK.Contracts is not served
// here). Text recognition is a Windows component that no served package provides, so this
// stand-in reports that no recognizer is installed for any language: TryCreateFromLanguage gives
// null, as the real API does in that case.
using System;
using System.Threading.Tasks;
using Windows.Globalization;
using Windows.Graphics.Imaging;

namespace Windows.Media.Ocr
{
    public sealed class OcrEngine
    {
        private OcrEngine() { }

        /// <summary>Null: no recognizer for the language is installed.</summary>
        public static OcrEngine TryCreateFromLanguage(Language language) => null;

        public Task<OcrResult> RecognizeAsync(SoftwareBitmap bitmap) =>
            throw new PlatformNotSupportedException("No OCR recognizer is installed");
    }

    public sealed class OcrResult
    {
        public string Text { get; }
    }
}
