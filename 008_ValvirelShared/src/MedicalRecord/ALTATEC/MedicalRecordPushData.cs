using Valvirel.Library.Extensions;
using valviRel.Shared.Xml;
using JetBrains.Annotations;

namespace valviRel.Shared.MedicalRecord.ALTATEC
{
    /// <summary>
    /// Holds the GP user and location-type identifiers used to author a record push. Fields may be
    /// null, so callers check IsValid before building a record.
    /// </summary>
    public class MedicalRecordPushData
    {
        private readonly string _gpReferenceCode;
        private readonly string _gpReferenceGuid;
        private readonly string _locationTypeId;
        private readonly string _locationTypeGuid;
        private readonly string _locationTypeDescription;

        /// <summary>
        /// An all-null instance. It lets invalid or missing push data still be serialised for
        /// logging.
        /// </summary>
        public static MedicalRecordPushData Empty()
        {
            return new MedicalRecordPushData(null, null, null, null, null);
        }

        /// <summary>
        /// This class does not provide empty field checks any more.
        /// Users of the class should call IsValid() method instead.
        /// </summary>
        /// <param name="gpReferenceCode">it should NOT be null Or empty</param>
        /// <param name="gpReferenceGuid">it should NOT be null Or empty</param>
        /// <param name="locationTypeId">it should NOT be null Or empty</param>
        /// <param name="locationTypeGuid">it should NOT be null Or empty</param>
        /// <param name="locationTypeDescription">it should NOT be null Or empty</param>
        public MedicalRecordPushData([CanBeNull] string gpReferenceCode, [CanBeNull] string gpReferenceGuid, [CanBeNull] string locationTypeId,
            [CanBeNull] string locationTypeGuid, [CanBeNull] string locationTypeDescription)
        {
            _gpReferenceCode = gpReferenceCode;
            _gpReferenceGuid = gpReferenceGuid;
            _locationTypeId = locationTypeId;
            _locationTypeGuid = locationTypeGuid;
            _locationTypeDescription = locationTypeDescription;
        }

        public bool IsValid()
        {
            // The location type description is not checked, so a valid instance may still carry a
            // null or empty description.
            return !_gpReferenceCode.IsNullOrEmpty() && !_gpReferenceGuid.IsNullOrEmpty() && !_locationTypeId.IsNullOrEmpty() && !_locationTypeGuid.IsNullOrEmpty();
        }

        /// <summary>
        /// Author and person share the GP reference code as RefID. Only the person also carries the
        /// GUID.
        /// </summary>
        public IdentType GetAuthor()
        {
            return new IdentType
            {
                RefID = _gpReferenceCode
            };
        }

        public PersonType GetPerson()
        {
            return new PersonType
            {
                RefID = _gpReferenceCode,
                GUID = _gpReferenceGuid
            };
        }

        public TypeOfLocationType GetLocationType()
        {
            return new TypeOfLocationType
            {
                RefID = _locationTypeId,
                GUID = _locationTypeGuid,
                Description = _locationTypeDescription
            };
        }

        /// <summary>
        /// Only the RefID is set. It is used as the consultation's LocationTypeID.
        /// </summary>
        public IdentType GetLocationTypeId()
        {
            return new IdentType
            {
                RefID = _locationTypeId
            };
        }
    }
}
