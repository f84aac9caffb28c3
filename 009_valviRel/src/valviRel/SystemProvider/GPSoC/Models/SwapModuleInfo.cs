/*
 * Holds a list of module names and the one currently selected.
 */
using System.Collections.Generic;

namespace valviRel.SystemProvider.GPSoC.Models
{
	public class SwapModuleInfo
	{
		public string SelectedModule { get; set; }

		public List<string> Modules { get; set; }
	}
}
