/*
 * Builds and parses download folder names of the form "<version>_<timestamp>". The version comes
 * first and '_' separates it from the rest, so the version can be read back from a folder name.
 */
using System;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services
{
    public static class ChainDownloadDirectoryHelper
    {
        /// <summary>
        /// Version.ToString uses '.' between its parts, so this character cannot appear inside the
        /// version part of a folder name.
        /// </summary>
        private const char _directoryVersionSeperator = '_';
        
        public static String BuildNewDownloadDirectoryPath(ISystemCalls systemCalls, String downloadDir, Version version, DateTime dtNow)
        {
            var strDate = $"{dtNow.Year}.{dtNow.Month}.{dtNow.Day}.{dtNow.Hour}.{dtNow.Minute}.{dtNow.Second}.{dtNow.Millisecond}";
            return systemCalls.PathCombineSafe(downloadDir, $"{version}{_directoryVersionSeperator}{strDate}");
        }

        public static String SplitOutDirectoryVersionString(String finalDirectorySegment)
        {
            var arrDirSegments = finalDirectorySegment.Split(_directoryVersionSeperator);
            if (arrDirSegments.Length == 0)
            {
                return null;
            }

            return arrDirSegments[0];
        }
    }
}
