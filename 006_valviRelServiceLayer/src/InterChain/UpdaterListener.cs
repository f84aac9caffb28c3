/*
 * Listens on the updater pipe whose name carries the given process id.
 */
namespace valviRel.ServiceLayer.InterChain
{
    public class UpdaterListener : PipeListener
    {
	    public UpdaterListener(int processId) : base(PipeConstants.valviRelUpdaterPipe(processId))
	    {
		    //Intentionally Blank
	    }
    }
}
