/*
 * Owns one pipe connection: the stream, its handle, and a cancellation source whose token stops
 * the background read loop. Dispose cancels first so the read loop can end, then disposes the
 * stream, then the handle. Each step runs through PerformSafe, and an IOException carrying the
 * closed-server message is swallowed inside each step.
 */
using System;
using System.IO;
using System.Threading;
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.GPSoC.Service
{
	public class PipeClientState : IDisposable
	{
		private readonly ISafeFileHandle _handle;
		private readonly CancellationTokenSource _threadTokenSource = new CancellationTokenSource();

		public PipeClientState(Stream stream, ISafeFileHandle handle, int bufferSize)
		{
			Stream = stream;
			_handle = handle;
			BufferSize = bufferSize;
		}

		public Stream Stream { get; }
		public int BufferSize { get; }
		public bool IsInvalid => _handle.IsInvalid;
		/// <summary>
		/// Connected means the stream still allows both reading and writing.
		/// </summary>
		public bool IsConnected => Stream.CanRead && Stream.CanWrite;
		public bool IsCancellationRequested => _threadTokenSource.IsCancellationRequested;
		public CancellationToken Token => _threadTokenSource.Token;

		public void Dispose()
		{
			_PerformSafeFilterExpected(() => _threadTokenSource.CancelAndDispose(), "PipeClient: Cancel Dipose Token");
			_PerformSafeFilterExpected(Stream.Dispose, "PipeClient: Clearing Stream");
			_PerformSafeFilterExpected(_handle.Dispose, "PipeClient: Clearing Handle");
		}

		private static void _PerformSafeFilterExpected(Action action, string message)
		{
			PerformSafe.Action(() =>
			{
				try
				{
					action();
				}
				catch (IOException e) when (e.Message.Contains(PipeClient.AltatecNotRunningException))
				{
					//Altatec Running Exception is expected because when altatec closes, we will get this exception, so just carry on in close path
				}
			}, message);
		}
	}
}
