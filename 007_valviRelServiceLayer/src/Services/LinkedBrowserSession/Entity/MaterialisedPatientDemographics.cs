/*
 * Pairs a patient's demographics with the server-side patient id when there is one. Both
 * constructors are private, so the two static factories are the only way to build an instance, and
 * neither property can change afterwards.
 */
using valviRel.Shared.MedicalRecord;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Entity
{
    public class MaterialisedPatientDemographics
    {
        /// <summary>
        /// Stores both values as given; passing a null valvirelId gives the same result as
        /// CreateDemographicsOnly.
        /// </summary>
        public static MaterialisedPatientDemographics Create(string valvirelId, IPatientDemographics demographics)
            => new MaterialisedPatientDemographics(valvirelId, demographics);
        
        /// <summary>
        /// Leaves ValvirelId null, for demographics with no server-side patient.
        /// </summary>
        public static MaterialisedPatientDemographics CreateDemographicsOnly(IPatientDemographics demographics)
            => new MaterialisedPatientDemographics(demographics);
        
        private MaterialisedPatientDemographics(IPatientDemographics demographics)
        {
            Demographics = demographics;
        }

        private MaterialisedPatientDemographics(string valvirelId, IPatientDemographics demographics)
        {
            ValvirelId = valvirelId;
            Demographics = demographics;
        }

        public string ValvirelId { get; }

        public IPatientDemographics Demographics { get; }
    }
}
