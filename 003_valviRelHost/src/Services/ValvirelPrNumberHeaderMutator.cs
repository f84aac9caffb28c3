/*
 * Adds a ValvirelPrNumber header to outgoing HTTP headers when app settings hold one.
 */
using valviRel.ServiceLayer.Services;
using System.Net.Http.Headers;
using valviRel.Domain;

namespace valviRel.Host.Services
{
	public class ValvirelPrNumberHeaderMutator : IHeaderMutator
	{
		readonly IReadAppSettings _readAppSettings;

		public ValvirelPrNumberHeaderMutator(IReadAppSettings readAppSettings)
		{
			_readAppSettings = readAppSettings;
		}

		public void EditHeaders(HttpHeaders httpHeaders)
		{
			// Null settings or a null number both skip the header; a number 42 is added as "42".
			if (_readAppSettings?.ValvirelPrNumber is not null)
				httpHeaders.Add("ValvirelPrNumber", _readAppSettings.ValvirelPrNumber.Value.ToString());
		}
	}
}
