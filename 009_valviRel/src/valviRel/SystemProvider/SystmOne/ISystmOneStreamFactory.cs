using System.IO;

namespace valviRel.SystemProvider.SystmOne;

/// <summary>
/// Opens the stream to the SystmOne client integration listener on this machine.
/// </summary>
public interface ISystmOneStreamFactory
{
    Stream Create();
}
