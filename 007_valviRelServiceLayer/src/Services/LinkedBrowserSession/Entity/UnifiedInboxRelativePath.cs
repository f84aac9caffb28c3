/*
 * Unified inbox relative paths; EnumDescription holds each path's text.
 */
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Entity
{
    public enum UnifiedInboxRelativePath
    {
        [EnumDescription("all/failed")] AllFailed
    }
}
