/*
 * Client for the shared, unnumbered magic link pipe that reports a sign-in attempt starting and
 * then its success or error.
 */
namespace valviRel.ServiceLayer.InterChain
{
	public class MagicLinkNotifier : PipeNotifier
	{
		/// <summary>
		/// If no listener connects within one second, both notify methods return false.
		/// </summary>
		private const int _timeOutMilliseconds = 1000;

		public MagicLinkNotifier() : base(_timeOutMilliseconds, PipeConstants.MagicLinkPipe)
		{
			//Intentionally Blank
		}

		public bool TryNotifyStart()
		{
			return _SendMessage("AttemptingMagicLink");
		}

		public bool TryNotifyFinish(bool success)
		{
			return _SendMessage(success ? "MagicLinkSuccess" : "MagicLinkError");
		}
	}
}
