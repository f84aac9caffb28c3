/*
 * A native-to-web reply to a save-to-record request, carrying the request id, a status and a
 * message.
 */
using valviRel.Shared.DTO.AmbientScribe;
using System;

namespace valviRel.Shared.DTO.AmbientScribe
{
    public class SaveToRecordResponse : AmbientScribeNativeToWebMessageBase
    {
        public SaveToRecordResponse(string requestId, AmbientScribeStatus status, string message) : base(requestId, status, message)
        {
        }

        /// <summary>
        /// Always reports SaveToRecordResponse, whatever is passed to the constructor.
        /// </summary>
        public override AmbientScribeMessageType Type => AmbientScribeMessageType.SaveToRecordResponse;
    }
}
