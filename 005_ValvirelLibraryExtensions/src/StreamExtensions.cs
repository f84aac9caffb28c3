/*
 * Reads a stream to its end into memory, either synchronously in 16 KB chunks or asynchronously
 * through CopyToAsync.
 */
using System.IO;
using System.Threading.Tasks;

namespace Valvirel.Library.Extensions
{
    // ReSharper disable once InconsistentNaming
    public static class StreamExtensions
    {        
        public static byte[] ReadAsBytes(this Stream input)
        {
            var buffer = new byte[16*1024];
            using (var ms = new MemoryStream())
            {
                int read;
                // Read returns 0 only at end of stream, so short reads are still appended.
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
        public static async Task<byte[]> ReadAsBytesAsync(this Stream input) => 
            (await input.ReadToMemoryStreamAsync()).ToArray();
        public static async Task<MemoryStream> ReadToMemoryStreamAsync(this Stream input)
        {
            var ms = new MemoryStream();
            // After copying, the MemoryStream is positioned at its end; a caller reading it must
            // reset Position first, though ToArray copies the whole buffer regardless.
            await input.CopyToAsync(ms);
            return ms;
        }
    }
}
