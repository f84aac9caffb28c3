/*
 * Shrinks encoded image bytes toward a target byte size. It redraws the decoded image at ever
 * smaller scales and re-encodes it each time with the encoder matching the file extension, at
 * quality 80. ScaleToSize wraps the work. Only when Verbose logging is enabled does it log the
 * key/value trace gathered by _PerformResize, plus machine resource reports taken before and
 * after. _PerformResize returns the unmodified input when it is already small enough, the
 * extension has no encoder, or a save fails. Otherwise it returns the last encoding, which can
 * still be above target if a step stopped reducing the size.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using Serilog;

namespace valviRel.ServiceLayer.Services
{
    public class ImageResizerService : IImageResizerService
    {
        private readonly ISystemCalls _systemCalls;

        public ImageResizerService(ISystemCalls systemCalls)
        {
            _systemCalls = systemCalls;
        }

        /// <summary>
        /// The failed WrappedResult is the fallback handed to PerformWithDefault. A successful
        /// result may wrap the original bytes unchanged when no scaling happened.
        /// </summary>
        public WrappedResult<byte[]> ScaleToSize(byte[] data, string fileExtension, int targetByteSize)
        {
            return PerformSafe.PerformWithDefault(
                () =>
                {
                    var isVerboseEnabled = Log.IsEnabled(Serilog.Events.LogEventLevel.Verbose);
                    // The resource reports are only gathered when Verbose is enabled, because they
                    // are logged only then.
                    MachineAndProcessResourceReport _GetMPReportIfVerbose()
                        => !isVerboseEnabled ? null
                            : _systemCalls.GetMachineAndProcessResourceReportSafe();

                    var preResizeStats = _GetMPReportIfVerbose();
                    var resizeResults = _PerformResize(data, fileExtension, targetByteSize);
                    var postResizeStats = _GetMPReportIfVerbose();
                    if (isVerboseEnabled)
                    {
                        // Every collected key/value pair is pushed as a log property and combined
                        // into one disposable. They, and the optional resource reports, attach to
                        // the single Verbose event and are popped afterwards.
                        using (resizeResults.Item2.Select(x => PushProperty.Push(x.Item1, x.Item2)).Combine())
                        using (preResizeStats != null ? PushProperty.Push("PreDumpStats", preResizeStats.SerializeSimple()) : EmptyDisposable.Instance)
                        using (postResizeStats != null ? PushProperty.Push("PostDumpStats", postResizeStats.SerializeSimple()) : EmptyDisposable.Instance)
                        {
                            Log.Verbose("ImageResizeStats.");
                        }
                    }
                    return WrappedResult.Create(resizeResults.Item1);
                },
                WrappedResult.Fail<byte[]>("Failed to resize image"), 
                "Failed to resize image", Serilog.Events.LogEventLevel.Warning);
        }

        private static (byte[], ImmutableList<(string, object)>) _PerformResize(byte[] data, string fileExtension,
            int targetByteSize)
        {
            // The builder is shared by the local functions below, so each exit path returns every
            // value logged up to that point.
            var logBuilder = ImmutableList.CreateBuilder<(string, object)>();


            void _LogValue(string key, object val) => logBuilder.Add((key, val));

            (byte[], ImmutableList<(string, object)>) _GetInitialFail(int innerLoopCount)
            {
                // This exit returns the caller's original bytes, never a partly scaled image, and
                // marks the trace with DidExitWithoutScaling.
                _LogValue("DidExitWithoutScaling", true);
                _LogValue("InnerLoopCount", innerLoopCount);
                return (data, logBuilder.ToImmutable());
            }

            (byte[], ImmutableList<(string, object)>) _GetScaledSuccess(byte[] imageBytes, int innerLoopCount)
            {
                _LogValue("FinalMemoryStreamLength", imageBytes.Length);
                _LogValue("InnerLoopCount", innerLoopCount);
                return (imageBytes, logBuilder.ToImmutable());
            }

            int innerScalingLoopCount = 0;
            _LogValue("FileExtension", fileExtension);
            _LogValue("TargetByteSize", targetByteSize);
            _LogValue("OriginalSize", data.Length);
            // Data equal to the target size already fits, so no decoding happens and the original
            // is returned.
            if (data.Length <= targetByteSize)
            {
                return _GetInitialFail(innerScalingLoopCount);
            }

            // The target size is only an initial capacity; the stream grows as needed.
            using (var memoryStream = new MemoryStream(targetByteSize))
            {
                using (var memoryStreamOriginal = new MemoryStream(data))
                using (var originalImage = (Bitmap)Image.FromStream(memoryStreamOriginal))
                {
                    // The first save re-encodes the image at full scale. If that alone lands at or
                    // under the target, the loop never runs and the re-encoded full-size bytes are
                    // returned with InnerLoopCount 0.
                    if (!_SaveTemporary(originalImage, memoryStream, fileExtension))
                        return _GetInitialFail(innerScalingLoopCount);

                    var scale = 1.0;
                    var interimResults =
                        new List<(long imageMemoryLength, double scaleUpdate)>();
                    while (memoryStream.Length > targetByteSize)
                    {
                        innerScalingLoopCount++;
                        // Byte size roughly follows pixel area, so the square root of the size
                        // ratio gives a per-side factor. The 0.95 cap forces at least a 5% cut per
                        // pass. Example: target 500000 and current 2000000 give sqrt(0.25) = 0.5,
                        // so scale becomes 0.5. A next size of 600000 gives sqrt(0.833) ≈ 0.913,
                        // so scale becomes ≈ 0.456. The scale is cumulative and always applied to
                        // originalImage, so resampling never compounds.
                        scale *= Math.Min(Math.Sqrt((double) targetByteSize / memoryStream.Length), .95);
                        var originalImageByteSize = memoryStream.Length;
                        // The current size is kept for the growth check, then the stream is
                        // emptied so the next save replaces the previous bytes instead of
                        // appending to them.
                        memoryStream.SetLength(0);
                        using (var rescaledBitmap = _ScaleImage(originalImage, scale))
                        {
                            if (!_SaveTemporary(rescaledBitmap, memoryStream, fileExtension))
                                return _GetInitialFail(innerScalingLoopCount);
                        }

                        _LogValue($"InterimMemoryStreamLength_{interimResults.Count + 1}",
                            memoryStream.Length);
                        interimResults.Add((memoryStream.Length, scale));
                        // When a smaller scale did not yield fewer bytes, the loop stops and
                        // returns this latest encoding, even though it is still above the target.
                        if (memoryStream.Length >= originalImageByteSize)
                        {
                            Log.Information(
                                "Image has not reduced in size, returning image currently saved in memory. Original size: {originalSize:l}, file type: {type:l}, iteration results: \n{results:l}",
                                ((long)data.Length).ConvertToReadableFormat(), fileExtension,
                                _GenerateInterimResults(interimResults));
                            break;
                        }
                    }

                    // ToArray copies just the stream's used length, not its spare capacity.
                    return _GetScaledSuccess(memoryStream.ToArray(), innerScalingLoopCount);
                }
            }
        }

        private static Bitmap _ScaleImage(Image image, double scale)
        {
            using (PushProperty.Push("Scale", scale).Combine(PushProperty.Push("Width", image.Width), PushProperty.Push("Height", image.Height)))
            {
                // The casts truncate toward zero, so 1000x750 at scale 0.456 becomes 456x342.
                var newWidth = (int) (image.Width * scale);
                var newHeight = (int) (image.Height * scale);
                // The output is always 32bpp RGB whatever the source format was, and the source
                // DPI is copied over. The caller must dispose the returned bitmap.
                var newImage = new Bitmap(newWidth, newHeight, PixelFormat.Format32bppRgb);
                newImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                using (var graphics = Graphics.FromImage(newImage))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.CompositingQuality = CompositingQuality.HighQuality;
                    graphics.SmoothingMode = SmoothingMode.HighQuality;
                    graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    graphics.DrawImage(image, 0, 0, newImage.Width, newImage.Height);
                }

                return newImage;
            }
        }

        private static bool _SaveTemporary(Image image, Stream memoryStream, string fileExtension)
        {
            // Quality 80 is passed to whichever encoder is chosen.
            var encoderParameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 80L);
            var encoderParameters = new EncoderParameters(1) {Param = {[0] = encoderParameter}};
            var imageCodec = _GetImageCodecInfo(fileExtension);
            if (imageCodec == null)
            {
                Log.Warning("Unable to get image codec based on file extension: {extension}",
                    fileExtension ?? string.Empty);
                return false;
            }

            // Save exceptions are logged and turned into false, which makes _PerformResize fall
            // back to the original bytes.
            try
            {
                image.Save(memoryStream, imageCodec, encoderParameters);
                return true;
            }
            catch (Exception e)
            {
                Log.Warning(e, "Failed to save image to memory");
                return false;
            }
        }

        private static ImageCodecInfo _GetImageCodecInfo(string fileExtension)
        {
            var encoders = ImageCodecInfo.GetImageEncoders();
            var imageFormat = _GetImageFormatFromFileExtension(fileExtension);
            // An encoder is matched by comparing its FormatID with the ImageFormat Guid. The
            // result is null when the extension is unknown or no installed encoder matches.
            return imageFormat == null
                ? null
                : encoders.FirstOrDefault(codec => codec.FormatID == imageFormat.Guid);
        }

        private static ImageFormat _GetImageFormatFromFileExtension(string fileExtension)
        {
            // Matching is exact and case-sensitive with no leading dot, so "JPG" or ".jpg" yield
            // null.
            switch (fileExtension)
            {
                case "bmp":
                    return ImageFormat.Bmp;
                case "jpg":
                case "jpeg":
                    return ImageFormat.Jpeg;
                case "gif":
                    return ImageFormat.Gif;
                case "tif":
                case "tiff":
                    return ImageFormat.Tiff;
                case "png":
                    return ImageFormat.Png;
                default:
                    return null;
            }
        }

        private static string _GenerateInterimResults(
            IEnumerable<(long imageMemoryLength, double scaleUpdate)> rawResults)
        {
            var strBuilder = new StringBuilder();
            // Iterations are numbered from 1 and each scale is printed with at most two decimals.
            foreach (var result in rawResults.SelectWithIndexes().ToImmutableArray())
            {
                var byteSizeReadable = result.Item.imageMemoryLength.ConvertToReadableFormat();
                strBuilder.AppendLine(
                    $"Iteration {result.Index + 1}: updated size: {byteSizeReadable}, scale: {result.Item.scaleUpdate:0.##}");
            }

            return strBuilder.ToString();
        }
    }
}
