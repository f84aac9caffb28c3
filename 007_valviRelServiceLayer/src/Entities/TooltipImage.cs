/*
 * Icon choices for tooltips, with None as the default value 0 meaning no image.
 */
namespace valviRel.ServiceLayer.Entities
{
    public enum TooltipImage
    {
        None,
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
        Mention
    }
}
