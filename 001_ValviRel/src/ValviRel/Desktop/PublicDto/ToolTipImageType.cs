namespace Valvirel.Desktop.PublicDto
{
    /// <summary>
    /// Indicates which image should be shown on the ToolTip
    /// </summary>
    public enum ToolTipImageType
    {
        /// <summary>
        /// No Image is shown
        /// </summary>
        None,

        /// <summary>
        /// Values are implicit, so new images belong at the end to keep existing numbers. None
        /// stays 0.
        /// </summary>
        Chat,
        Drugs,
        Document,
        Hospital,
        Notes,
        MedicalRecord,
        RedFlag,
        Smartphone,
        SpeechBubble,
        Print,
        Megaphone,
        LightOn,
        PlayVideo,
        Children,
        Time,
        Aeroplane,
        Happy,
        Earth,
        Antibiotic,
        Prescription,
        Ringer,
        Sms,
        Lungs,
        Heart,
        Mention,
    }
}
