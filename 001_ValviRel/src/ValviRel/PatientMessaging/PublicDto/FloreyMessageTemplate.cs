/*
 * Describes one Florey message template: its text, linked medical code, scheduling and batch
 * options, record saving, availability, product type and display category. The static Create
 * factory maps its positional arguments onto these properties.
 */
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;

namespace Valvirel.PatientMessaging.PublicDto;

public class FloreyMessageTemplate
{
    public string? Title { get; set; }
    public Guid Id { get; set; }
    /// <summary>
    /// May be null; Create fills it from its parameter named condition.
    /// </summary>
    public MedicalCodeIdentity? MedicalCodeIdentity { get; set; }
    public string? TemplateBody { get; set; }

    public bool CanSchedule { get; set; }
    public bool AvailableInBatchForFree { get; set; }

    public bool CanAutoSaveToRecord { get; set; }
    public string? SupportArticleUrl { get; set; }
    public FloreyAvailabilityState Availability { get; set; }
    public FloreyProductType Type { get; set; }
    public FloreyDisplayCategory DisplayCategory { get; set; }
    /// <summary>
    /// Optional; Create fills it from defaultUserGroup.
    /// </summary>
    public int? DefaultUserGroupId { get; set; }

    /// <summary>
    /// The parameter order differs from the property order: availability and type come before
    /// availableInBatchForFree and canAutoSaveToRecord. Callers must therefore follow this
    /// parameter list. Swapping the two adjacent bool arguments, or the two strings, still compiles
    /// but assigns the wrong fields.
    /// </summary>
    public static FloreyMessageTemplate Create(
        string title,
        Guid id,
        MedicalCodeIdentity? condition,
        string templateBody,
        bool canSchedule,
        FloreyAvailabilityState availability,
        FloreyProductType type,
        bool availableInBatchForFree,
        bool canAutoSaveToRecord,
        string supportArticleUrl,
        FloreyDisplayCategory category,
        int? defaultUserGroup)
    {
        // Each of the twelve parameters is copied to exactly one property, and properties have no
        // defaults beyond their type defaults.
        return new FloreyMessageTemplate
        {
            Title = title,
            Id = id,
            MedicalCodeIdentity = condition,
            TemplateBody = templateBody,
            CanSchedule = canSchedule,
            Availability = availability,
            Type = type,
            AvailableInBatchForFree = availableInBatchForFree,
            CanAutoSaveToRecord = canAutoSaveToRecord,
            SupportArticleUrl = supportArticleUrl,
            DisplayCategory = category,
            DefaultUserGroupId = defaultUserGroup
        };
    }
}
