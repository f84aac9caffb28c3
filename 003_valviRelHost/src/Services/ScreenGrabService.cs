/*
 * Reads English text off the primary screen with Windows OCR. GetTextFromScreen awaits the
 * capture, which copies the screen into a GDI+ bitmap, encodes it as PNG in memory and decodes
 * that into a SoftwareBitmap, then passes it to RecognizeAsync. Conversion and recognition each
 * run through PerformSafe.PerformTask with fail values of null and empty string, and a null bitmap
 * skips OCR and yields empty text.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using valviRel.Shared.Extensions;
using valviRel.UI;
using Serilog;
using Serilog.Events;
using Windows.Globalization;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;
using Windows.Storage.Streams;

namespace valviRel.Host.Services
{
	public class ScreenGrabService : IScreenGrabService
	{
		/// <summary>
		/// Created once per instance for the en-GB language and reused by every recognition call.
		/// </summary>
		readonly OcrEngine _ocrEngine = OcrEngine.TryCreateFromLanguage(new Language("en-GB"));

		async Task<string> IScreenGrabService.GetTextFromScreen()
		{
			var softwareBitmap = await _GetBitmapFromScreenAsync();

			if (softwareBitmap is null)
				return string.Empty;
			
			return await RecognizeAsync(softwareBitmap);
		}

		public Task<string> RecognizeAsync(SoftwareBitmap softwareBitmap) =>
			Valvirel.Library.Extensions.PerformSafe.PerformTask(async () =>
			{
				var result = await _ocrEngine.RecognizeAsync(softwareBitmap);
				return result.Text;
			},
				failValue: string.Empty,
				message: "OCR failed",
				level: LogEventLevel.Warning);

		static Task<SoftwareBitmap> _GetBitmapFromScreenAsync()
		{
			var screenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
			var screenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
			var bitmap = new Bitmap(screenWidth, screenHeight, PixelFormat.Format32bppArgb);

			try
			{
				using (Graphics memoryGrahics = Graphics.FromImage(bitmap))
				{
					// Copies from the primary screen's own origin into bitmap position 0,0, so a
					// 1920x1080 primary fills the bitmap exactly.
					memoryGrahics.CopyFromScreen(
						System.Windows.Forms.Screen.PrimaryScreen.Bounds.X,
						System.Windows.Forms.Screen.PrimaryScreen.Bounds.Y,
						0,
						0,
						System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size,
						CopyPixelOperation.SourceCopy);
				}
			}
			catch (Exception e)
			{
				// Logs and carries on, so the bitmap still goes on to conversion without captured
				// pixels.
				Log.Warning(e, "Screen grab failed ({height}x{width})", screenHeight, screenWidth);
			}

			return Valvirel.Library.Extensions.PerformSafe.PerformTask(
				async () =>
				{
					// Disposes the GDI+ bitmap once it has been encoded into the stream.
					using (bitmap)
					using (var stream = new InMemoryRandomAccessStream())
					{
						bitmap.Save(stream.AsStream(), ImageFormat.Png);
						var decoder = await BitmapDecoder.CreateAsync(stream);
						return await decoder.GetSoftwareBitmapAsync();
					}
				},
				failValue: null,
				message: "Failed to convert screen grab to PNG SoftwareBitmap",
				level: LogEventLevel.Warning);
		}
	}
}
