/*
 * Starts a chunked download by handing the options, the progress callback and the cancellation
 * token to ChunkedDownloaderAsync.StartDownload. It also passes along the web and system call
 * services that were given to the constructor.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.FileDownloader
{
	public class ChunkedDownloader : IChunkedDownloader
	{
		private readonly IWebSystemCalls _webSystemCalls;
		private readonly ISystemCalls _systemCalls;

		public ChunkedDownloader(IWebSystemCalls webSystemCalls, ISystemCalls systemCalls)
		{
			_webSystemCalls = webSystemCalls;
			_systemCalls = systemCalls;
		}

		public Task<RetryableChunkedDownload> DownloadChunked(ChunkedDownloadOptions options, Action<FileProgress> onProgressChanged, CancellationToken cancellationToken)
		{
			return ChunkedDownloaderAsync.StartDownload(options, onProgressChanged, _webSystemCalls, _systemCalls, cancellationToken);
		}
	}
}
