/*
 * Declares a single call that logs smart card information.
 */
namespace valviRel.ServiceLayer.Interfaces
{
    public interface ISmartcardService
    {
        void LogSmartCardInfo();
    }
}
