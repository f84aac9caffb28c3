namespace valviRel.ServiceLayer.InterChain
{
	public static class PipeConstants
	{
		public const string MagicLinkPipe = "MagicLinkPipe";

		/// <summary>
		/// Updater and chain pipes carry the owning process id, so each process listens on its own
		/// pipe, e.g. id 42 gives "valviRelUpdaterPipe42".
		/// </summary>
		public static string valviRelUpdaterPipe(int processId)
		{
			return $"valviRelUpdaterPipe{processId.ToString()}";
		}

		public static string valviRelChainPipe(int processId)
		{
			return $"valviRelChainPipe{processId.ToString()}";
		}

	}
}
