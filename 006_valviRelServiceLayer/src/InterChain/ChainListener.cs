/*
 * Listens on the chain pipe whose name carries the given process id.
 */
namespace valviRel.ServiceLayer.InterChain
{
	public class ChainListener : PipeListener
	{
		public ChainListener(int processId) : base(PipeConstants.valviRelChainPipe(processId))
		{
			//Intentionally Blank
		}
	}
}
