/*
 * Sends text to a named-pipe server and publishes each text chunk read back on an observable. Each
 * send runs under one lock. If no connected state exists, the send clears the old state, gets a
 * new one from the factory and starts a background read loop tied to that state's token.
 * Connection and IO failures map to PipeClientSendResult values and clear the state, so the next
 * send reconnects.
 */
using System;
using System.IO;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.SystemProvider.ALTATEC.GPSoC;
using Altatec.TransactionIM.Client.Common;
using Altatec.TransactionIM.Client.Common.Responses;
using Serilog;

namespace valviRel.SystemProvider.GPSoC.Service
{
	public class PipeClient : IDisposable, IPipeClient
	{
		/// <summary>
		/// Matched as a substring of IOException messages to tell a closed server apart from other
		/// IO errors, here and in PipeClientState.
		/// </summary>
		public const string AltatecNotRunningException = "No process is on the other end of the pipe";
		private readonly IPipeClientStateFactory _factory;
		private readonly IAltatecGPSoCLogger _logger;
		private readonly ISystemCalls _systemCalls;
		private readonly object _lock = new object();

		private readonly DisposeSafeSubject<string> _messagesSubject = DisposeSafe.CreateSubject<string>();
		private PipeClientState _pipeClientState;

		public PipeClient(IPipeClientStateFactory factory, IAltatecGPSoCLogger logger, ISystemCalls systemCalls)
		{
			_factory = factory;
			_logger = logger;
			_systemCalls = systemCalls;
		}

		public IObservable<string> Messages => _messagesSubject.SafeObservable();

		public PipeClientSendResult SendMessage(string message, MessageType messageType) => _PerformLocked(() => _SendMessage(message, messageType));

		public void Reset() => _ClearConnection();

		public void OnConnectionError(TransactionIMBaseResponse response) => _ClearConnection();

		public void Dispose()
		{
			_pipeClientState?.Dispose();
			_pipeClientState = null;
			_messagesSubject.Dispose();
		}

		private PipeClientSendResult _SendMessage(string message, MessageType messageType)
		{
			// A null state counts as disconnected, as does one whose stream can no longer both
			// read and write.
			if ((_pipeClientState?.IsConnected ?? false) == false)
			{
				_ClearConnection();
				_pipeClientState = _CreatePipeClientState(_OnReceivedMessage);
			}

			if (_pipeClientState == null || _pipeClientState.IsInvalid)
			{
				// Reads the Win32 error left by the failed connection attempt: 2 maps to
				// FailedPipeDoesNotExist, 231 to FailedPipeBusy, and any other code to
				// FailedConnectingToPipe.
				var lastError = Marshal.GetLastWin32Error();
				var failedConnectingToPipe = lastError == 2
					? PipeClientSendResult.FailedPipeDoesNotExist
					: lastError == 231
						? PipeClientSendResult.FailedPipeBusy
						: PipeClientSendResult.FailedConnectingToPipe;

				_logger.LogOnce("Error occurred while connecting to the NamedPipe. Error Code: {lastError} {errorType}",
					lastError, failedConnectingToPipe);
				return failedConnectingToPipe;
			}

			try
			{
				_logger.LogPipeClient("PipeClient sent message", $"Id: {Guid.NewGuid()}\n" +
				                                                 $"Message Type: {messageType}\n" +
				                                                 $"Message Body:\n{message}");
				
				// AutoFlush sends the text during Write, so pipe errors surface inside this try.
				// The writer is not disposed, because disposing it would also close the shared
				// pipe stream.
				var sw = new StreamWriter(_pipeClientState.Stream, new UTF8Encoding()) { AutoFlush = true };
				sw.Write(message);
				return PipeClientSendResult.Success;
			}
			catch (IOException e) when (e.Message.Contains(AltatecNotRunningException))
			{	
				_ClearConnection();
				return PipeClientSendResult.FailedAltatecNotRunning;
			}
			catch (Exception e)
			{
				_logger.LogOnce(e, $"Error occurred while writing message:\n{message}");
				_ClearConnection();
				return PipeClientSendResult.FailedUnknownException;
			}
		}

		private void _OnReceivedMessage(string message)
		{
			_logger.LogPipeClient("PipeClient received message", $"Id: {Guid.NewGuid()}\n" +
			                                                    $"Message Body:\n{message}");
			
			_messagesSubject.SafeOnNext(message);
		}

		private void _ClearConnection()
		{
			// The snapshot is taken before locking, so clearing does nothing if another caller has
			// already replaced the state. Calls from inside _SendMessage work because the lock is
			// re-entrant on the same thread.
			var snapReference = _pipeClientState;
			_PerformLocked(() =>
			{
				if (!ReferenceEquals(snapReference, _pipeClientState))
				{
					return false;
				}

				Log.Verbose("PipeClient: Clearing Connection");
				_pipeClientState?.Dispose();
				_pipeClientState = null;
				return true;
			});
		}

		private T _PerformLocked<T>(Func<T> fnPerform)
		{
			lock (_lock)
			{
				return fnPerform();
			}
		}

		private PipeClientState _CreatePipeClientState(Action<string> onNextMessage)
		{
			var state = _factory.CreatePipeClientState();
			if (state == null) return null;

			PerformSafe.ActionTask(() => _systemCalls.TaskRun(() => _PerformRead(state, onNextMessage), state.Token), "Pipe Client: Outer running Task");
			return state;
		}

		/// <summary>
		/// Each chunk is decoded on its own. A message longer than the buffer arrives as several
		/// strings, and a multi-byte character split between reads is not rejoined.
		/// </summary>
		private async Task _PerformRead(PipeClientState state, Action<string> onNextMessage)
		{
			try
			{
				var readBuffer = new byte[state.BufferSize];
				var encoder = new UTF8Encoding();

				while (!state.IsCancellationRequested)
				{
					var bytesRead = await state.Stream.ReadAsync(readBuffer, 0, state.BufferSize, state.Token);
					// A zero-byte read waits 50 ms and tries again until the state is cancelled.
					if (bytesRead <= 0)
					{
						Log.Verbose("Altatec PipeClient Stream Read did not return any bytes");
						await _systemCalls.TaskDelay(TimeSpan.FromMilliseconds(50));
						continue;
					}

					var line = encoder.GetString(readBuffer, 0, bytesRead);
					onNextMessage(line);
				}
			}
			catch (IOException e) when (e.Message.Contains(AltatecNotRunningException))
			{
				//Altatec Running Exception is expected because when altatec closes, we will get this exception, so just carry on in close path
			}
			catch (Exception e)
			{
				// Once the state is cancelled, as its Dispose does, errors end the loop without
				// logging.
				if (state.IsCancellationRequested) return;
				_logger.LogOnce(e, $"{nameof(PipeClient)}: Read from PipeServer");
			}
		}
	}
}
