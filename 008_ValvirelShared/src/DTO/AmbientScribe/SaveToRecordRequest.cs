/*
 * A web-to-native message asking to save a consultation's items to a patient's record. It also
 * carries the consultation's start time, its type and whether dictation mode was used.
 */
using System.Collections.Generic;

namespace valviRel.Shared.DTO.AmbientScribe
{
    public class SaveToRecordRequest : AmbientScribeWebToNativeMessageBase
    {
        public string PatientId { get; set; }
        public string ConsultationId { get; set; }
        public List<ConsultationItemDto> ConsultationItems { get; set; }
        public string ConsultationStartTime { get; set; }
        public ConsultationTypeEnum ConsultationTypeDescription { get; set; }
        public bool DictationMode { get; set; }
    }
}
