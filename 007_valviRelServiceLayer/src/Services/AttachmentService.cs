/*
 * Loads patient attachments from three sources and returns each as a WrappedResult whose failure
 * text replaces an exception. The sources are the patient provider, a file on this computer, and a
 * PDF summary that the API renders from the raw medical record. Provider and file work runs
 * through _systemCalls.TaskRun, so callers always get a Task back. Rendered or previewed bytes can
 * then be written to one of two temp folders under the executing location, and each folder can be
 * emptied on its own. A stored last-used time decides whether attachments should be preloaded.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Valvirel.Account.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Attachments;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Serilog.Events;
using PrincipalSystemType = valviRel.Domain.PrincipalSystemType;

namespace valviRel.ServiceLayer.Services
{
    public class AttachmentService : IAttachmentService
    {
        /// <summary>
        /// Injected collaborators, set once in the constructor; every file, clock and path
        /// operation goes through _systemCalls.
        /// </summary>
        readonly IPatientProvider _patientProvider;
        readonly ISystemCalls _systemCalls;
        readonly IApiClient _apiClient;
        readonly IIdentityProvider _identityProvider;
        readonly IReadAppSettings _appSettings;
        readonly ILocalPersistence _localPersistence;
        
        /// <summary>
        /// Relative to the executing location and resolved on each use by
        /// _GetPatientRecordSummaryDirectory. It is kept separate from the previews folder, so
        /// clearing one folder leaves the other's files in place.
        /// </summary>
        private static readonly string _patientRecordFilesRelativePath = Path.Combine("temp", "valviRel", "PatientRecordSummaries");
        private static readonly string _documentPreviewsRelativePath = Path.Combine("temp", "valviRel", "DocumentPreviews");

        public AttachmentService(
            IPatientProvider patientProvider,
            ISystemCalls systemCalls,
            IApiClient apiClient,
            IIdentityProvider identityProvider,
            IReadAppSettings appSettings,
            ILocalPersistence localPersistence)
        {
            _patientProvider = patientProvider;
            _systemCalls = systemCalls;
            _apiClient = apiClient;
            _identityProvider = identityProvider;
            _appSettings = appSettings;
            _localPersistence = localPersistence;
        }

        public Task<PrincipalSystemFeatureState> CanGetAttachmentsFromProvider(PatientIdentity identity)
        {
            return _systemCalls.TaskRun(
                () => _patientProvider.CanGetAttachments(identity)
            );
        }

        public Task<WrappedResult<ImmutableArray<ProviderAttachmentMetadata>>> GetAttachmentsFromProvider(PatientIdentity identity)
        {
            return _systemCalls.TaskRun(
                () =>
                {
                    return _patientProvider.GetAttachments(identity);
                }
            );
        }

        public Task<WrappedResult<Attachment>> GetAttachmentFromProvider(PatientIdentity identity, string documentId)
        {
            return _systemCalls.TaskRun(
                () =>
                {
                    return _patientProvider.GetAttachment(identity, documentId);
                }
            );
        }

        /// <summary>
        /// Checks run in order: name and size, then empty, then the limit, and only then are the
        /// bytes read, so an oversized file is never loaded. With a limit of 10,000,000 bytes, a
        /// 12,000,000-byte file fails at the size check before any read.
        /// </summary>
        public Task<WrappedResult<Attachment>> GetAttachmentFromFileSystem(string filePath, long maximumAttachmentFileSizeBytes)
        {
            return _systemCalls.TaskRun(
                () =>
                {
                    var attachmentFileName = _systemCalls.FileGetNameFromPathSafe(filePath, "AttachmentService.GetAttachmentFromFileSystem");
                    var attachmentFileSize = PerformSafe.Perform<long>(
                        () => _systemCalls.GetFileSizeBytes(filePath),
                        "we couldn't read the file size");

                    // If either lookup yields null, the load ends here with a generic failure.
                    if (attachmentFileName is null || attachmentFileSize is null)
                    {
                        return WrappedResult.Fail<Attachment>("we couldn't load it from your computer");
                    }

                    // A zero-byte file is rejected even though it is within any limit.
                    if (attachmentFileSize == 0)
                    {
                        return WrappedResult.Fail<Attachment>("it's an empty file");
                    }

                    if (attachmentFileSize > maximumAttachmentFileSizeBytes)
                    {
                        return WrappedResult.Fail<Attachment>("it's larger than the limit of " + maximumAttachmentFileSizeBytes.ConvertToReadableFormat());
                    }

                    var contents = PerformSafe.Perform(() => _systemCalls.FileReadAllBytes(filePath), "we couldn't find a file at that file path");
                    if (contents == null)
                    {
                        return WrappedResult.Fail<Attachment>("we couldn't read it");
                    } 
                    // The creation time is read last and is not checked, so whatever PerformSafe
                    // returns for it is passed on as it is.
                    var fileCreatedAt = PerformSafe.Perform<DateTimeOffset>(() => _systemCalls.GetFileCreatedAt(filePath), $"because we couldn't read the date that it was created");

                    // The file path fills the second slot and the bare file name the third;
                    // GeneratePatientRecordSummary fills the same two slots with a generated name
                    // and a display title.
                    return WrappedResult.Create(Attachment.CreateWithLoadedAttachments(
                            AttachmentSourceType.LocalFile,
                    filePath,
                            attachmentFileName,
                            contents,
                            fileCreatedAt
                    ));
                });
        }

        /// <summary>
        /// Runs four steps in order, and any failing step returns a failed result. It fetches the
        /// raw record on a background task, builds a PDF request with the organisation details and
        /// patient identity, has the API render it, and reads the response body into bytes.
        /// </summary>
        public async Task<WrappedResult<Attachment>> GeneratePatientRecordSummary(PatientIdentity identity, ImmutableArray<PatientRecordSection> includedSections,
            PatientThreadPatient patient)
        {
            var patientMedicalRecordResult = await _systemCalls.TaskRun(() => _patientProvider.GetMedicalRecordRaw(null, identity));

            // A successful call can still carry no record or blank XML, which would leave nothing
            // to convert, so all three conditions are checked.
            if (!patientMedicalRecordResult.Success ||
                patientMedicalRecordResult.Result == null ||
                patientMedicalRecordResult.Result.Xml.IsNullEmptyOrWhiteSpace())
            {
                return WrappedResult.Fail<Attachment>("Failed to read medical record");
            }

            var clinicalSystemOrganisation = _identityProvider.GetOrganisation();
            // Format comes from _MapPatientRecordFormat, which throws for any system type other
            // than Altatec and SystmOne; that exception leaves this method instead of becoming a
            // failed result.
            var request = new PatientRecordPdfRequest
            {
                ValviRelOrgId = clinicalSystemOrganisation.ValviRelId,
                OrganisationDetails = new PatientRecordGpDetails
                {
                    Address = clinicalSystemOrganisation.AddressDisplay,
                    PhoneNumber = clinicalSystemOrganisation.PhoneNumber,
                    Name = clinicalSystemOrganisation.Name
                },
                Patient = identity.ToPatientExternalIdentityDto(),
                PatientRecordSnapshot = new PatientRecordSnapshot
                {
                    RawMedicalRecord = patientMedicalRecordResult.Result.Xml,
                    Format = _MapPatientRecordFormat(patientMedicalRecordResult.Result.SystemType)
                },
                IncludedSections = includedSections
            };

            var pdfResponse = await _apiClient.ConvertPatientRecordToPdf(request);
            if (pdfResponse.Success is false)
            {
                return WrappedResult.Fail<Attachment>("Failed to convert patient record to PDF");
            }

            // A null from the body read takes the failure branch below.
            var pdfBytes = await PerformSafe.PerformTask(() => pdfResponse.Result.Content?.ReadAsByteArrayAsync(), null, $"Failed to read contents of patient record PDF");
            if (pdfBytes is null)
            {
                return WrappedResult.Fail<Attachment>("Failed to read content of patient record PDF");
            }
            
            // One instant stamps both the generated name and the attachment time. For a patient
            // displayed as "Test Patient", the name is the 17-digit yyyyMMddHHmmssfff timestamp
            // plus "_TestPatientRecordSummary.pdf", and the title is "Test Patient Record
            // Summary.pdf". With no patient info, both names fall back to "Patient".
            var now = _systemCalls.DateTimeOffsetNow;
            return WrappedResult.Create(Attachment.CreateWithLoadedAttachments(
                    AttachmentSourceType.PatientRecordPdf,
                    $"{string.Format("{0:yyyyMMddHHmmssfff}", now)}_{patient?.PatientInfo?.DisplayName.Replace(" ", "") ?? "Patient"}RecordSummary.pdf",
                    $"{patient?.PatientInfo?.DisplayName ?? "Patient"} Record Summary.pdf",
                    pdfBytes,
                    now
                )
            );
        }

        public WrappedResult<string> GeneratePatientRecordSummaryTempFile(byte[] contents, string fileName)
        {
            return _GenerateTempFileInDirectory(_GetPatientRecordSummaryDirectory(), contents, fileName);
        }

        public WrappedResult<string> GenerateDocumentPreviewTempFile(byte[] contents, string fileName)
        {
            return _GenerateTempFileInDirectory(_GetDocumentPreviewDirectory(), contents, fileName);
        }

        public bool ClearPatientRecordSummaryTempFiles()
        {
            return _ClearTempFilesFromDirectory(_GetPatientRecordSummaryDirectory());
        }

        public bool ClearDocumentPreviewTempFiles()
        {
            return _ClearTempFilesFromDirectory(_GetDocumentPreviewDirectory());
        }

        /// <summary>
        /// Returns true only when the NavigationDesktopRedesign feature is on and attachments were
        /// last used within 30 days. Last used 10 days ago gives true; 45 days ago or never
        /// recorded gives false. The comparison is strict, so a time exactly at the limit gives
        /// false.
        /// </summary>
        public bool ShouldPreLoadAttachments()
        {
            if (_appSettings.IsFeatureEnabled(FeatureName.NavigationDesktopRedesign))
            {
                var lastUsedAttachments = _localPersistence.GetLastUsedAttachments();
                var limit = _systemCalls.DateTimeNow.AddDays(-30);
                return lastUsedAttachments == null ? false : lastUsedAttachments > limit;
            }
            
            return false;
        }

        /// <summary>
        /// Stores the current time, which ShouldPreLoadAttachments later compares against its
        /// 30-day window.
        /// </summary>
        public void RegisterUserViewedAttachments()
        {
            _localPersistence.SetHasUsedAttachmentsAt(_systemCalls.DateTimeNow);
        }
        
        /// <summary>
        /// The filePath parameter is the target directory, not a file. The directory is created if
        /// absent before contents are checked, so a call with null contents still leaves the
        /// directory behind. The name goes through ReplaceInvalidFileNameCharacters and
        /// AddGuidToFilename before it is joined to the directory, and the full path is returned on
        /// success.
        /// </summary>
        private WrappedResult<string> _GenerateTempFileInDirectory(string filePath, byte[] contents, string fileName)
        {
            var patientRecordTempDirectoryCreated = _systemCalls.DirectoryExists(filePath) ||
                                                  _systemCalls.DirectoryCreateDirectorySafe(filePath);
            if (!patientRecordTempDirectoryCreated)
            {
                return WrappedResult.Fail<string>($"Failed to create directory for temp file {filePath}");
            }
    
            if (contents is null)
            {
                return WrappedResult.Fail<string>($"Could not create temp file {filePath} - empty file contents");
            }

            var sanitisedFileName = _systemCalls.ReplaceInvalidFileNameCharacters(fileName);
            var uniqueFileName = _systemCalls.AddGuidToFilename(sanitisedFileName);
            
            var fullFilePath = _systemCalls.PathCombine(filePath, uniqueFileName);
            
            //expect this to be false all the time but putting incase
            if (_systemCalls.FileExists(fullFilePath))
            {
                return WrappedResult.Create(fullFilePath);
            }

            var errorMessage = $"Failed to write temp file to {fullFilePath}";
            // A write failure is logged at Information level and returned with the same message
            // that was logged.
            if (!PerformSafe.Action(() =>
            {
                _systemCalls.FileWriteAllBytes(fullFilePath, contents);
            }, errorMessage, LogEventLevel.Information))
            {
                return WrappedResult.Fail<string>(errorMessage);
            }
            
            return WrappedResult.Create(fullFilePath);
        }

        /// <summary>
        /// Returns true when the directory is missing. Otherwise success is judged by
        /// DirectoryGetFilesShallow finding nothing after ClearDirectorySafe, not by
        /// ClearDirectorySafe itself. Any exception inside yields false with no log entry.
        /// </summary>
        private bool _ClearTempFilesFromDirectory(string directory)
        {
            return PerformSafe.PerformNoLog(() =>
            {
                if (_systemCalls.DirectoryExists(directory) is false)
                {
                    return true;
                }

                _systemCalls.ClearDirectorySafe(directory);

                var directoryEntries = _systemCalls.DirectoryGetFilesShallow(directory);
                return directoryEntries.None();
            }, false);
        }

        private string _GetPatientRecordSummaryDirectory() => _systemCalls.GetFullPathRelativeToExecuting(_patientRecordFilesRelativePath);
        private string _GetDocumentPreviewDirectory() => _systemCalls.GetFullPathRelativeToExecuting(_documentPreviewsRelativePath);

        /// <summary>
        /// Only Altatec and SystmOne have snapshot formats; Vision, Unknown and any other value
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        private RecordSnapshotFormat _MapPatientRecordFormat(PrincipalSystemType resultSystemType)
        {
            switch (resultSystemType)
            {
                case PrincipalSystemType.Altatec:
                    return RecordSnapshotFormat.AltatecXml;
                case PrincipalSystemType.SystmOne:
                    return RecordSnapshotFormat.SystmOneXml;
                case PrincipalSystemType.Vision:
                case PrincipalSystemType.Unknown:
                default:
                    throw new ArgumentOutOfRangeException(nameof(resultSystemType), resultSystemType, null);
            }
        }
    }
}
