/*
 * Combines the reception stream workflow and content contracts and adds a system initialisation
 * call.
 */
namespace valviRel.ServiceLayer.Interfaces
{
    public interface IReceptionStreamService : IReceptionStreamWorkflowService, IReceptionStreamContentService
    {
        void InitialiseSystem();
    }
}
