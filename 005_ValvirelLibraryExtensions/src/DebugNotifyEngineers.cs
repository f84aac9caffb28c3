/*
 * RaiseMessage runs only in DEBUG builds, because Conditional removes its calls elsewhere. Even
 * then it acts only when EnableRaiseMessages is true, and the static constructor starts it as
 * false.
 */
using System.Diagnostics;

namespace Valvirel.Library.Extensions {

    public static class DebugNotifyEngineers {
        static DebugNotifyEngineers() {
            EnableRaiseMessages = false;
        }

        public static bool EnableRaiseMessages { get; set; }

        [Conditional("DEBUG")]
        public static void RaiseMessage(string message) {
            if (!EnableRaiseMessages) {
                return;
            }

            var output = message + "\n" + Environment.StackTrace;
        }
    }
}
