/*
 * Three-state check value in which None stands apart from an explicit On or Off.
 */
namespace valviRel.ServiceLayer.Services
{
    public enum CheckedType
    {
        None,
        On,
        Off
    }
}
