/*
 * Holds a saved workflow window size. UpdateAndSave takes the height first, then the width.
 */
namespace valviRel.UI
{
    public interface IWorkflowPreferences
    {
        double Height { get; }
        double Width { get; }

        void UpdateAndSave(double height, double width);
    }
}
