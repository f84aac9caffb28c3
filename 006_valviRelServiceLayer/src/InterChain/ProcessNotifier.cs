using System;

namespace valviRel.ServiceLayer.InterChain
{
	public abstract class ProcessNotifier : PipeNotifier
	{
		/// <summary>
		/// Milliseconds before a Timout Exception is thrown if the Named pipe cannot be connected to
		/// </summary>
		private const int _timeOutMilliseconds = 5000;

		protected ProcessNotifier(int processId, Func<int,string> getPipeName, int? overrideTimeoutMs = null) : base(overrideTimeoutMs ?? _timeOutMilliseconds, getPipeName(processId))
		{
			//Intentionally Blank
		}

		/// <summary>
		/// Sends "Close" to the process that owns the pipe; false if not connected or the pipe
		/// broke.
		/// </summary>
		public bool Close()
		{
			return _SendMessage("Close");
		}

	}
}
