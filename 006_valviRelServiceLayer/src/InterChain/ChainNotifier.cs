/*
 * Connects to a process's chain pipe, waiting 5000 ms unless a timeout override is given.
 */
namespace valviRel.ServiceLayer.InterChain
{
	public class ChainNotifier : ProcessNotifier
	{
		public ChainNotifier(int processId, int? overrideTimeoutMs = null) : base(processId, PipeConstants.valviRelChainPipe, overrideTimeoutMs)
		{
			//Intentionally Blank
		}
	}
}
