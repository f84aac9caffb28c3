/*
 * Maps outcome labels, matched exactly and case-sensitively by the default string comparer, to
 * SNOMED code values from SNOMEDCodeNames and SnomedCodes.
 */
using System.Collections.Generic;

namespace valviRel.Shared.MedicalCodes
{
    public static class PatientOutcomeCodes
    {
        /// <summary>
        /// Face-to-face, Video and Telephone share one value, so several labels can give the same
        /// code, and a code cannot be turned back into one label.
        /// </summary>
        public static readonly Dictionary<string, string> MedicalCodes = new Dictionary<string, string>
        {
            {"Face-to-face", SNOMEDCodeNames.FaceToFaceConsultation},
            {"Video", SNOMEDCodeNames.FaceToFaceConsultation},
            {"Telephone", SNOMEDCodeNames.FaceToFaceConsultation},
            {"Home visit", SnomedCodes.Procedure.HomeVisit},
            {"Advice", SnomedCodes.Finding.GivenAdvice },
            {"Prescription", SnomedCodes.Event.Prescription },
            {"Referral", SnomedCodes.Procedure.Referral },
            {"Signposted", SnomedCodes.Finding.Signposted },
            {"Admin Message", SnomedCodes.Event.AdminMessage },
            {"Other", SnomedCodes.AdministrativeStatus.OtherDescription }
        };
    }
}
