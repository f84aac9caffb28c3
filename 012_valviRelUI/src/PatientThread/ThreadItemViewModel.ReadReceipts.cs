using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.PatientThread;

public partial class ThreadItemViewModel
{
    /// <summary>
    /// One receipt for each user state of the note, the sender's own left out; no states left, no
    /// receipts model. Starts in the short view.
    /// </summary>
    private static ReadReceiptsViewModel? _CreateReadReceiptsModel(PatientThreadUser? sender, ImmutableArray<NoteUserState> noteUserStates)
    {
        var receipts = noteUserStates
            .Where(x => sender is null || x.User?.Id != sender.Id)
            .ToImmutableArray(_MapReadReceipt);
        return receipts.IsEmpty ? null : new ReadReceiptsViewModel(receipts, false);
    }
}

/// <summary>
/// Who a thread item comes from: the patient (questionnaire answers, patient-initiated requests)
/// or, for every other content type, the practice's users.
/// </summary>
public static class PatientThreadContentTypeSenderExtensions
{
    public static bool IsFromPatient(this PatientThreadContentType type)
        => type is PatientThreadContentType.Florey or PatientThreadContentType.PatientInitiated;

    public static bool IsFromUser(this PatientThreadContentType type) => !type.IsFromPatient();
}
