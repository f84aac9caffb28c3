/*
 * Holds a set of Windows folder paths as strings, covering application data, program files and
 * desktop folders.
 */
namespace Valvirel.Desktop.PublicDto
{
	public class FolderPaths
	{
	    public string LocalApplicationData { get; set; }
		public string CommonApplicationData { get; set; }
		public string ProgramFilesX86 { get; set; }
		public string ProgramFiles { get; set; }
		public string Desktop { get; set; }
		public string DesktopDirectory { get; set; }
		public string CommonDesktopDirectory { get; set; }
	}
}
