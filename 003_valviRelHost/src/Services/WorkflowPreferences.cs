using valviRel.ServiceLayer.Interfaces;
using valviRel.UI;

namespace valviRel.Host.Services
{
    /// <summary>
    /// The workflow window's size as the user left it, kept in local persistence. With nothing
    /// saved both are NaN, which WPF takes as "size to content".
    /// </summary>
    public class WorkflowPreferences : IWorkflowPreferences
    {
        private readonly ILocalPersistence _localPersistence;

        private WorkflowPreferences(ILocalPersistence localPersistence, double height, double width)
        {
            _localPersistence = localPersistence;
            Height = height;
            Width = width;
        }

        public double Height { get; private set; }
        public double Width { get; private set; }

        public static WorkflowPreferences LoadFromDefaultSettings(ILocalPersistence localPersistence)
        {
            var saved = localPersistence.GetWorkflowPreferences();
            return new WorkflowPreferences(localPersistence, saved?.Height ?? double.NaN, saved?.Width ?? double.NaN);
        }

        public void UpdateAndSave(double height, double width)
        {
            Height = height;
            Width = width;
            _localPersistence.SetWorkflowPreferences(new ServiceLayer.Entities.WorkflowPreferences(height, width));
        }
    }
}
