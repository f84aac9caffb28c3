/*
 * Holds the callback signature for reporting a write-to-record outcome: context, saved-on-send
 * flag, consultation items, result and an optional conversation label.
 */
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using valviRel.Shared.MedicalRecord;

namespace valviRel.ServiceLayer.Interfaces.WriteToRecord
{
    public static class WriteToRecordCallbacks
    {
        public delegate void TrackResult(string context, bool? isSavedOnSend,
            ImmutableArray<ConsultationItem> items, Result result, string conversationLabel = null);
    }
}
