/*
 * Load progress of a patient thread folder, from never loaded to fully loaded.
 */
namespace valviRel.ServiceLayer.Entities
{
    public enum PatientThreadFolderLoadState
    {
        None,
        NeverLoaded,
        PartiallyLoaded,
        FullyLoaded
    }
}
