/*
 * Holds a memory report. The total is the sum of the per-kind values, each already rounded to
 * whole megabytes.
 */
using Microsoft.Web.WebView2.Core;
using System.Collections.Generic;

namespace valviRel.UI.Webviews
{
    public class WebviewMemoryUsage
    {
        public double TotalMemoryUsageInMb { get; set; }
        public IReadOnlyDictionary<CoreWebView2ProcessKind, double> MemoryUsageInMbByKind { get; set; }
    }
}
