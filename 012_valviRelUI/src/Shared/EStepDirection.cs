/*
 * Two step directions: Next is value 0 and the default, and Back is 1.
 */
namespace valviRel.UI.Shared
{
    public enum EStepDirection
    {
        Next,
        Back
    }
}
