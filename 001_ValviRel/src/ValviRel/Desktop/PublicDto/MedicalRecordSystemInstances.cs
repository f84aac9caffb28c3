/*
 * Records a medical record system's process count and window titles.
 */
namespace Valvirel.Desktop.PublicDto
{
	public class MedicalRecordSystemInstances
	{
		public string System { get; set; }
		public int ProcessCount { get; set; }
		public string WindowTitles { get; set; }
	}
}
