/*
 * Supplies the current IApplicationContext on request through GetContext.
 */
namespace valviRel.ServiceLayer.Interfaces
{
    public interface IApplicationContextProvider
    {
        IApplicationContext GetContext();
    }
}
