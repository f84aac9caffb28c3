/*
 * Scales image bytes toward a target byte size, using the file extension to identify the format.
 */
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IImageResizerService
    {
        WrappedResult<byte[]> ScaleToSize(byte[] data, string fileExtension, int targetByteSize);
    }
}
