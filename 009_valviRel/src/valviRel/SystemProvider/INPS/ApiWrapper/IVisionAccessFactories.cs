using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.INPS.ApiWrapper
{
    /// <summary>
    /// Starts a Vision connection on its own worker thread; the caller kills the thread when done.
    /// </summary>
    public interface IVisionAccessFactory
    {
        WrappedResult<VisionAccessData> Create();
    }

    /// <summary>The Vision COM API.</summary>
    public interface IVisionAccessCOMFactory : IVisionAccessFactory
    {
    }

    /// <summary>The mock Vision system, answering from canned files.</summary>
    public interface IVisionAccessMockFactory : IVisionAccessFactory
    {
    }
}
