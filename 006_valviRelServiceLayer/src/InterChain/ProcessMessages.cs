/*
 * Defines one inter-process message constant, CLOSE.
 */
namespace valviRel.ServiceLayer.InterChain
{
    public static class ProcessMessages
    {
        public const string CLOSE = "Close";
    }
}
