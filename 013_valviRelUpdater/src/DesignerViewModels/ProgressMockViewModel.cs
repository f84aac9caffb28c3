/*
 * Provides a fixed two-entry progress list, one waiting and one at a download percentage, so a
 * progress view has sample rows to bind to.
 */
using System.Collections.Generic;
using valviRel.Updater.Services;

namespace valviRel.Updater.DesignerViewModels
{
    public class ProgressMockViewModel
    {
        public ProgressMockViewModel()
        {
            Progress = new[]
            {
                new ProgressModel(ProgressType.UpToDate, "Waiting..."),
                new ProgressModel(ProgressType.DownloadProgress, "Downloading 13%")
            };
        }

        public IEnumerable<ProgressModel> Progress { get; }
    }
}
