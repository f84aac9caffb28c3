/*
 * Snapshot formats: three XML variants plus None, which is 0.
 */
namespace valviRel.Shared.DTO;

public enum RecordSnapshotFormat
{
    None,
    AltatecXml,
    SystmOneXml,
    VisionXml
}
