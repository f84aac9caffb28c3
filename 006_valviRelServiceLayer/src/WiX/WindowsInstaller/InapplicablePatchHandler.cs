using System;

namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// Describes a handler invoked when a patch is found to be inapplicable.
    /// </summary>
    /// <param name="patch">Path to the inapplicable patch.</param>
    /// <param name="exception">Exception detailing why the patch is inapplicable.</param>
    public delegate void InapplicablePatchHandler(string patch, Exception exception);
}
