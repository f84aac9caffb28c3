/*
 * Contract for detecting an Altatec CDB number, returned as a nullable integer.
 */
namespace valviRel.UI
{
    public interface IAltatecCdbDetector
    {
        int? TryDetectAltatecCdbFromProcessWindowOrConfig();
    }
}
