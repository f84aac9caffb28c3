/*
 * Opens a client handle to a fixed local named pipe through the Win32 CreateFile call and wraps it
 * for PipeClient. The handle is requested with read and write access and no sharing. It opens only
 * a pipe that already exists, in overlapped mode, so the FileStream built on it can read and write
 * asynchronously. An invalid handle is disposed and null is returned, which PipeClient treats as a
 * failed connection.
 */
using System;
using System.Runtime.InteropServices;
using Valvirel.Library.Extensions;
using Microsoft.Win32.SafeHandles;

namespace valviRel.SystemProvider.GPSoC.Service
{
	public class AltatecPipeClientStateFactory : IPipeClientStateFactory
	{
		/// <summary>
		/// This one value sizes the FileStream buffer and is also handed on as the length of each
		/// read in PipeClient.
		/// </summary>
		private const int _bufferSize = 4096;
		private const string _pipeName = @"\\.\pipe\transactionimclientservice";

		// CreateFile - https://msdn.microsoft.com/en-us/library/windows/desktop/aa363858(v=vs.85).aspx
		private const uint _genericRead = (0x80000000);
		private const uint _genericWrite = (0x40000000);
		private const uint _openExisting = 0x3;
		private const uint _fileFlagOverlapped = 0x40000000;

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern SafeFileHandle CreateFile(String pipeName, UInt32 dwDesiredAccess, UInt32 dwShareMode, IntPtr lpSecurityAttributes,
			UInt32 dwCreationDisposition, UInt32 dwFlagsAndAttributes, IntPtr hTemplate);

		public PipeClientState CreatePipeClientState()
		{
			// Create the named pipe file on ALTATEC
			var handle = _CreateFileHandle();

			// Check the validity of the client handle to the named pipe.
			if (handle.IsInvalid)
			{
				PerformSafe.ActionNoLog(handle.Dispose);
				return null;
			}

			var stream = new System.IO.FileStream(handle, System.IO.FileAccess.ReadWrite, _bufferSize, true);
			return new PipeClientState(stream, new SafeFileHandleWrapper(handle), _bufferSize);
		}

		private static SafeFileHandle _CreateFileHandle()
		{
			// SetLastError on the import keeps the Win32 error code available to PipeClient when
			// the returned handle is invalid.
			return CreateFile(_pipeName, _genericRead | _genericWrite, 0, IntPtr.Zero, _openExisting, _fileFlagOverlapped, IntPtr.Zero);
		}

		private class SafeFileHandleWrapper : ISafeFileHandle
		{
			private readonly SafeFileHandle _handle;

			public SafeFileHandleWrapper(SafeFileHandle handle)
			{
				_handle = handle;
			}

			public void Dispose()
			{
				_handle.Dispose();
			}

			public bool IsInvalid => _handle.IsInvalid;
		}
	}
}
