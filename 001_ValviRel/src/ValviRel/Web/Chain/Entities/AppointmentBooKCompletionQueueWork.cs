/*
 * Defines immutable messages that carry a completed appointment book for one organisation and time
 * window. AppointmentBookCompletionBase holds the organisation, the From–To window and the source
 * system. AppointmentBookCompletionBlobBase adds the appointments inline, while the two InBlob
 * queue work classes carry a blob URI instead. Constructors only copy arguments; nothing checks
 * that From precedes To or that appointments fall inside the window.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using valviRel.Shared.DTO;

namespace valviRel.Web.Chain.Entities
{
    /// <summary>
    /// Abstract root, so only derived work types are created. OrganisationId, From and To are not
    /// nullable and every message has them, while SourceSystemType may be null.
    /// </summary>
    public abstract class AppointmentBookCompletionBase {
        public AppointmentBookCompletionBase(int organisationId,
                                             DateTimeOffset from,
                                             DateTimeOffset to,
                                             PrincipalSystemType? sourceSystemType) {
            OrganisationId = organisationId;
            From = from;
            To = to;
            SourceSystemType = sourceSystemType;
        }
		
        public int                  OrganisationId   { get; }
        public DateTimeOffset       From             { get; }
        public DateTimeOffset       To               { get; }
        public PrincipalSystemType? SourceSystemType { get; }
    }

     /// <summary>
     /// Adds the appointments themselves to the base fields. ImmutableArray is a struct, so a
     /// default value passed in stays default, and reading Length or enumerating it then throws.
     /// Pass ImmutableArray&lt;AppointmentBookItem&gt;.Empty for no appointments.
     /// </summary>
     public abstract class AppointmentBookCompletionBlobBase : AppointmentBookCompletionBase {
        public AppointmentBookCompletionBlobBase(int organisationId,
                                             DateTimeOffset from,
                                             DateTimeOffset to,
                                             ImmutableArray<AppointmentBookItem> appointments,
                                             PrincipalSystemType? sourceSystemType) : base(organisationId, from, to, sourceSystemType) {
            Appointments = appointments;
        }
		
        public ImmutableArray<AppointmentBookItem> Appointments    { get; }
    }

    /// <summary>
    /// Inline variant whose UserId is a non-nullable int, so every instance names a user. In the
    /// constructor, userId comes second, before from and to.
    /// </summary>
    public class AppointmentBookCompletionQueueWork : AppointmentBookCompletionBlobBase {
        public AppointmentBookCompletionQueueWork(int organisationId,
                                                  int userId,
                                                  DateTimeOffset from,
                                                  DateTimeOffset to,
                                                  ImmutableArray<AppointmentBookItem> appointments,
                                                  PrincipalSystemType? sourceSystemType) : base(organisationId, from, to, appointments, sourceSystemType) {
            UserId = userId;
        }

        public int UserId { get; }
    }

    /// <summary>
    /// Inline scrape variant. UserId is nullable here, and BlobUploadedAt is kept even though the
    /// appointments travel inline. In this constructor sourceSystemType comes last, after
    /// blobUploadedAt.
    /// </summary>
    public class AppointmentBookScrapeCompletionBlobWork : AppointmentBookCompletionBlobBase {
        public AppointmentBookScrapeCompletionBlobWork(
            int organisationId,
            int? userId,
            DateTimeOffset from,
            DateTimeOffset to,
            ImmutableArray<AppointmentBookItem> appointments,
            DateTimeOffset blobUploadedAt,
            PrincipalSystemType? sourceSystemType) : base(organisationId, from, to, appointments, sourceSystemType){  
               UserId = userId;
               BlobUploadedAt = blobUploadedAt;
        }

        public int? UserId { get; }
        public DateTimeOffset BlobUploadedAt { get; }
    }

    /// <summary>
    /// Inline variant with no fields of its own; only its type sets it apart from the other
    /// appointment-carrying work.
    /// </summary>
    public class IntegratedClinicUploadInBlobWork : AppointmentBookCompletionBlobBase {
        public IntegratedClinicUploadInBlobWork(int organisationId,
                                                DateTimeOffset from,
                                                DateTimeOffset to,
                                                ImmutableArray<AppointmentBookItem> appointments,
                                                PrincipalSystemType? sourceSystemType) : base(organisationId, from, to, appointments, sourceSystemType) {
        }
    }
    
    /// <summary>
    /// Derives from the plain base, so it carries no appointments. BlobName and BlobUri locate
    /// them, alongside the upload time, a nullable UserId and a WorkRequestId. Here
    /// sourceSystemType comes before the blob arguments, unlike the inline scrape work, so
    /// positional calls must follow this order.
    /// </summary>
    public class AppointmentBookScrapeInBlobCompletionQueueWork : AppointmentBookCompletionBase {
        public AppointmentBookScrapeInBlobCompletionQueueWork(int organisationId,
                                                  int? userId,
                                                  DateTimeOffset from,
                                                  DateTimeOffset to,
                                                  PrincipalSystemType? sourceSystemType,
                                                  string blobName,
                                                  DateTimeOffset blobUploadedAt,
                                                  string blobUri,
                                                  int workRequestId) : base(organisationId, from, to, sourceSystemType) {
            UserId = userId;
            BlobName = blobName;
            BlobUploadedAt = blobUploadedAt;
            BlobUri = blobUri;
            WorkRequestId = workRequestId;
        }

        public int? UserId { get; }
        public int WorkRequestId { get; }
        public string   BlobName         { get; }
        public DateTimeOffset BlobUploadedAt { get; }
        public string BlobUri { get; }
    }
    
    /// <summary>
    /// Queue message for an integrated clinic upload held in a blob. Only BlobUri locates the data;
    /// it has no blob name, upload time or user.
    /// </summary>
    public class IntegratedClinicUploadInBlobQueueWork : AppointmentBookCompletionBase {
        public IntegratedClinicUploadInBlobQueueWork(int organisationId,
                                                  DateTimeOffset from,
                                                  DateTimeOffset to,
                                                  PrincipalSystemType? sourceSystemType,
                                                  string blobUri) : base(organisationId, from, to, sourceSystemType) {
            BlobUri = blobUri;
        }

        public string BlobUri { get; }
    }

    /// <summary>
    /// One appointment in a book, immutable once built. appointmentType and clinicians are optional
    /// parameters defaulting to null, so a six-argument call leaves both unset.
    /// </summary>
    public class AppointmentBookItem {
        public AppointmentBookItem(string id,
                                   int? altatecSessionId,
                                   string slotType,
                                   string siteName,
                                   DateTimeOffset startTime,
                                   PatientDemographicDetails bookedPatient,
                                   AppointmentType? appointmentType = null,
                                   ImmutableArray<string>? clinicians = null) {
            Id = id;
            AltatecSessionId = altatecSessionId;
            SlotType = slotType;
            SiteName = siteName;
            StartTime = startTime;
            BookedPatient = bookedPatient;
            AppointmentType = appointmentType;
            Clinicians = clinicians;
        }

        public string Id { get; }
        public int? AltatecSessionId { get; }
        public string SlotType { get; }
        public string SiteName { get; }
        public DateTimeOffset StartTime { get; }
        public PatientDemographicDetails BookedPatient { get; }
        public AppointmentType? AppointmentType { get; }
        /// <summary>
        /// A nullable ImmutableArray, so null means no clinicians were given, which differs from an
        /// empty list.
        /// </summary>
        public ImmutableArray<string>? Clinicians { get; }
    }
}
