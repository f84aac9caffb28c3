/*
 * Connects to a process's updater pipe, waiting 5000 ms unless a timeout override is given.
 */
namespace valviRel.ServiceLayer.InterChain
{
	public class UpdaterNotifier : ProcessNotifier
	{
		public UpdaterNotifier(int processId, int? overrideTimeoutMs = null) : base(processId, PipeConstants.valviRelUpdaterPipe, overrideTimeoutMs)
		{
			//Intentionally Blank
		}
	}
}
