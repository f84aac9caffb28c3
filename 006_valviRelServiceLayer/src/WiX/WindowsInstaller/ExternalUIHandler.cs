using System;
using Microsoft.Deployment.WindowsInstaller;

namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// Handler for external user interface messages.
    /// </summary>
    /// <param name="messageType">Type of message.</param>
    /// <param name="message">Message text.</param>
    /// <param name="buttons">Buttons to display.</param>
    /// <param name="icon">Icon to display.</param>
    /// <param name="defaultButton">Default button style.</param>
    /// <returns>Result of message.</returns>
    public delegate MessageResult ExternalUIHandler(InstallMessage messageType, string message, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton);
}
