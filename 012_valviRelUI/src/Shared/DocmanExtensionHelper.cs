/*
 * Strips a trailing .xx2 extension, in any letter case, from file names and holds the title and
 * message of the Docman-attachment dialog.
 */
using System.Text.RegularExpressions;

namespace valviRel.UI.Shared
{
    public static class DocmanExtensionHelper
    {
        private static readonly Regex _docmanExtensionPattern = new Regex(@"\.xx2$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        
        public static string DocmanFileAttachedDialogTitle => "Docman file attached"; 
        
        public static string DocmanFileAttachedDialogMessage => "You have selected one or more Docman files,\nthey will be attached as images with no annotations";
        
        
        /// <summary>
        /// For example "Scan.XX2" becomes "Scan"; a name without that ending comes back unchanged.
        /// </summary>
        public static string MapDocmanFileName(string fileName) => _docmanExtensionPattern.Replace(fileName, "");

    }
}
