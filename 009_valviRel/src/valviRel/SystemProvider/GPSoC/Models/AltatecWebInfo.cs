/*
 * Carries one path string for callers to read and set.
 */
namespace valviRel.SystemProvider.GPSoC.Models
{
	public class AltatecWebInfo
	{
		public string AltatecWebPath { get; set; }
	}
}
