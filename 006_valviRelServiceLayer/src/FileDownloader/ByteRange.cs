/*
 * Immutable pair of byte offsets; TotalRange is To minus From.
 */
namespace valviRel.ServiceLayer.FileDownloader
{
	public struct ByteRange
	{
		public ByteRange(long from, long to)
		{
			From = from;
			To = to;
		}

		public long From { get; }
		public long To { get; }
		public long TotalRange => To - From;
	}
}
