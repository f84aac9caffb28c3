/*
 * Declares a single method that receives a WindowVisibility value.
 */
namespace valviRel.UI.Shared
{
    public interface IPatientInteractionViewModel
    {
        void RegisterWindowIsVisible(WindowVisibility visibility);
    }
}
