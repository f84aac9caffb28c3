using System;
using Microsoft.Deployment.WindowsInstaller;

namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// Handler for external user interface messages which use records.
    /// </summary>
    /// <param name="messageType">Type of message.</param>
    /// <param name="messageRecord">Record used for information for the message.</param>
    /// <param name="buttons">Buttons to display.</param>
    /// <param name="icon">Icon to display.</param>
    /// <param name="defaultButton">Default button style.</param>
    /// <returns>Result of message.</returns>
    public delegate MessageResult ExternalUIRecordHandler(InstallMessage messageType, Record messageRecord, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton);
}
