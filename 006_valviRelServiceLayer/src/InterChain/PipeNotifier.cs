using System;
using System.IO;
using System.IO.Pipes;
using Serilog;

namespace valviRel.ServiceLayer.InterChain
{
	public abstract class PipeNotifier : IDisposable
	{
		/// <summary>
		/// Sends <see cref="StreamWriter"/>.
		/// <remarks>Disposing the writer means you can't use the pipe again, so only use a PipeNotifier for a single pipe message</remarks>
		/// </summary>
		private readonly StreamWriter? _writer;

		/// <summary>
		/// Connects to a named pipe
		/// </summary>
		/// <param name="timeout">Milliseconds before Timeout Exception is thrown if that Named pipe cannot be connected to</param>
		/// <param name="pipeName">Name of Pipe to connect to</param>
		protected PipeNotifier(int timeout, string pipeName)
		{
			try
			{
				// Connects to a pipe on the local machine only.
				var pipeClient = new NamedPipeClientStream(pipeName);
				pipeClient.Connect(timeout);
				_writer = new StreamWriter(pipeClient);
			}
			//Another Chain already connected to the Named Pipe. Safety feature to avoid Chains sending multiple notifications
			catch (IOException ex) when (ex.Message.Contains("The semaphore timeout period has expired."))
			{
				Log.Verbose(ex, "Another notifier will have already connected to named pipe");
			}
			//If wrong user is running and tries to connect with this user running, the pipe won't exist under the incorrect user
			catch (UnauthorizedAccessException ex) when (ex.Message.Contains("Access to the path is denied."))
			{
				Log.Verbose(ex, "Access denied to the named pipe");
			}
			// pipe not created by running Chain
			catch (TimeoutException ex)
			{
				Log.Verbose(ex, pipeName + " pipe timeout");
			}
			catch (FileNotFoundException ex)
			{
				Log.Verbose(ex, pipeName + " pipe not found");
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error with client " + pipeName + " pipe");
			}
		}
		
		public void Dispose()
		{
			try
			{
				_writer?.Dispose();
			}
			// if stopping a message
			catch (IOException ex) when (ex.Message.Contains("Pipe is broken"))
			{
				Log.Verbose(ex, "PipeNotifier Dispose - Broken Pipe");
			}
			catch (Exception ex)
			{
				Log.Error(ex, "PipeNotifier Dispose");
			}
		}

		/// <summary>
		/// Writes one line and flushes at once so the listener, which reads line by line, gets the
		/// message without waiting for disposal.
		/// </summary>
		protected bool _SendMessage(string message)
		{
			if (_writer == null)
			{
				return false;
			}
			try
			{
				_writer.WriteLine(message);
				_writer.Flush();
			}
			//Can only send a single message down a named pipe.
			catch (IOException ex) when(ex.Message.Contains("Pipe is broken"))
			{
				Log.Verbose(ex, "PipeNotifier Dispose - Broken Pipe");
				return false;
			}
			return true;
		}
	}
}
