/*
 * Wraps the outcome of sending one request over the pipe: the send status, any error response,
 * whether it timed out, and the typed response. Success needs both a Success send status and a
 * non-null response. GetFailMessage joins the send status and timeout flag, plus the error's type,
 * code and description when an error is present.
 */
using valviRel.SystemProvider.GPSoC.Service;
using Valvirel.Library.Extensions;
using Altatec.TransactionIM.Client.Common.Responses;

namespace valviRel.SystemProvider.GPSoC.Helpers
{
	/// <summary>
	/// A step Class to make considering the error responses easier to handle
	/// </summary>
	public class SendRequestResult<T> where T : TransactionIMBaseResponse
	{
		private readonly PipeClientSendResult _sendResult;
		private readonly TransactionIMErrorResponse _error;
		private readonly bool _timedOut;
		
		public SendRequestResult(PipeClientSendResult sendResult, TransactionIMErrorResponse error, bool timedOut, T response)
		{
			_sendResult = sendResult;
			_error = error;
			_timedOut = timedOut;
			Response = response;
		}

		public bool Success => _sendResult == PipeClientSendResult.Success && Response != null;

		public T Response { get; }

		public string GetFailMessage()
		{
			var sendMessage = $"Send: {_sendResult.GetDescription()} : Timeout {_timedOut}";
			return _error == null
				? sendMessage
				: $"{sendMessage} : {_error.MessageType}-{_error.EventCode}-{_error.EventDescription}";
		}
	}
}
