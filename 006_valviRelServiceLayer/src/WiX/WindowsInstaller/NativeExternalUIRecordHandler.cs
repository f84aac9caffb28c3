namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// Native handler for external user interface messages which use records.
    /// </summary>
    /// <param name="context">Context pointer.</param>
    /// <param name="messageType">Type of message.</param>
    /// <param name="recordHandle">Handle of the record used for the message.</param>
    /// <returns>Result of message.</returns>
    internal delegate int NativeExternalUIRecordHandler(nint context, int messageType, int recordHandle);
}
