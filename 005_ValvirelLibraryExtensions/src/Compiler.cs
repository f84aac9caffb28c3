/*
 * Warning does nothing at run time; its Obsolete attribute flags every caller.
 */
namespace Valvirel.Library.Extensions {
    public static class Compiler {
        [Obsolete("Marks placeholder code...")]
        public static void Warning(string message) { }
    }
}
