/*
 * Defines the message template types as a layered hierarchy: an id and owner base, then a layer
 * holding the validated title, body, SNOMED codes and folder path, then request and response
 * shapes. MessageTemplate is the input shape, with nullable required flags and attachment ids.
 * MessageTemplateResponse and its management-view subclass are output shapes, with plain bools and
 * attachment metadata. Folder paths and pathway templates group scheduled messages with a delay
 * and an order.
 */
namespace Valvirel.PatientMessaging.PublicDto;

#nullable enable

using System;
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using valviRel.Shared.DTO;

/// <summary>
/// Root of the hierarchy; Id and Owner are nullable, so an instance may exist without either.
/// </summary>
public abstract class MessageTemplateBase
{
    public string? Id { get; set; }
    public string? Owner { get; set; }
}

public abstract class MessageTemplateDtoBase : MessageTemplateBase
{
    public string? Type { get; set; }

    /// <summary>
    /// Title must be 1 to 50 characters long. In the error message {0} is the member name, {1} the
    /// maximum of 50 and {2} the minimum of 1, for example "Title must be at least 1 and at max 50
    /// characters long."
    /// </summary>
    [Required(ErrorMessage = "{0} is required.")]
    [StringLength(50, ErrorMessage = "{0} must be at least {2} and at max {1} characters long.", MinimumLength = 1)]
    [DataType(DataType.Text)]
    public string Title { get; set; }

    /// <summary>
    /// Body follows the same rule with an upper bound of 450 characters; MultilineText is only a
    /// display hint and checks nothing.
    /// </summary>
    [Required(ErrorMessage = "{0} is required.")]
    [StringLength(450, ErrorMessage = "{0} must be at least {2} and at max {1} characters long.", MinimumLength = 1)]
    [DataType(DataType.MultilineText)]
    public string Body { get; set; }

    public ImmutableArray<SnomedCodeFull>? SnomedCodes { get; set; }

    public TemplatePath? Path { get; set; }
}

public class MessageTemplate : MessageTemplateDtoBase
{
    /// <summary>
    /// Required on a bool? rejects a missing value but still accepts false; a plain bool would
    /// default to false and always pass.
    /// </summary>
    [Required]
    public bool? AllowReplyByDefault { get; set; }

    [Required]
    public bool? IsDefault { get; set; }

    /// <summary>
    /// MaxLength(5) allows at most five attachment ids when the template is validated.
    /// </summary>
    [MaxLength(5)] public ImmutableArray<int>? AttachedDocumentIds { get; set; }

    public bool? AllowAsSms { get; set; }
    public bool? AllowAsBatch { get; set; }
    /// <summary>
    /// A nested array whose inner arrays each hold a group of ints.
    /// </summary>
    public ImmutableArray<ImmutableArray<int>>? TagGroups { get; set; }
}

public class MessageTemplatesResponse
{
    /// <summary>
    /// This is the only constructor, and Templates has no setter, so the array is fixed once the
    /// response is built.
    /// </summary>
    public MessageTemplatesResponse(ImmutableArray<MessageTemplateResponse> templates)
    {
        Templates = templates;
    }

    public ImmutableArray<MessageTemplateResponse> Templates { get; }
}

public class MessageTemplateResponse : MessageTemplateDtoBase
{
    /// <summary>
    /// Unlike the nullable flags on MessageTemplate, these flags are plain bools that default to
    /// false.
    /// </summary>
    public bool AllowReplyByDefault { get; set; }
    public bool IsDefault { get; set; }

    /// <summary>
    /// The response carries attachment metadata (id, name, size) rather than the bare ids the
    /// request takes.
    /// </summary>
    public ImmutableArray<MessageTemplateAttachment>? Attachments { get; set; }
}

public class MessageTemplateAttachment
{
    public int Id { get; set; }
    public string FileName { get; set; }
    /// <summary>
    /// FileSize is a long, so sizes beyond the int range can be represented.
    /// </summary>
    public long FileSize { get; set; }
}

public class MessageTemplateManagementViewResponse
{
    public ImmutableArray<MessageTemplateManagementView> Templates { get; set; }
}

/// <summary>
/// Adds flags saying whether the template may be sent as SMS or in a batch; they are non-nullable
/// here, unlike AllowAsSms and AllowAsBatch on MessageTemplate.
/// </summary>
public class MessageTemplateManagementView : MessageTemplateResponse
{
    public bool IsAllowedAsSms { get; set; }
    public bool IsAllowedAsBatch { get; set; }
}

/// <summary>
/// A folder path is an array of named folders; a null Folders holds no path.
/// </summary>
public class TemplatePath
{
    public ImmutableArray<TemplateFolder>? Folders { get; set; }
}

public class TemplateFolder
{
    public string? Name { get; set; }
}

/// <summary>
/// Groups scheduled message templates under a title, with a folder path and SnomedCode entries, not
/// the SnomedCodeFull that message templates use.
/// </summary>
public class PathwayTemplate
{
    public string? Id { get; set; }
    public string? Title { get; set; }
    public ImmutableArray<ScheduledMessageTemplate>? ScheduledMessageTemplates { get; set; }

    public ImmutableArray<SnomedCode>? SnomedCodes { get; set; }

    public TemplatePath? Path { get; set; }
}

public class ScheduledMessageTemplate
{
    public string? Title { get; set; }

    public string? Body { get; set; }

    /// <summary>
    /// DelaySpan is the only non-nullable member of this type.
    /// </summary>
    public TimeSpanDto DelaySpan { get; set; }

    public int? Order { get; set; }
}
