/*
 * Picks the factory that builds the Vision access object. The mock factory is used only when mock
 * principal systems are enabled and the configured mock system is Vision. Any other combination,
 * including mocks enabled for a different system, falls through to the COM factory.
 */
using Valvirel.Library.Extensions;
using valviRel.Domain;

namespace valviRel.SystemProvider.INPS.ApiWrapper
{
    public class VisionAccessSelectorFactory : IVisionAccessFactory
    {
        private readonly IReadAppSettings _readAppSettings;
        private readonly IVisionAccessCOMFactory _comFactory;
        private readonly IVisionAccessMockFactory _mockFactory;

        public VisionAccessSelectorFactory(IReadAppSettings readAppSettings, IVisionAccessCOMFactory comFactory, IVisionAccessMockFactory mockFactory)
        {
            _readAppSettings = readAppSettings;
            _comFactory = comFactory;
            _mockFactory = mockFactory;
        }

        public WrappedResult<VisionAccessData> Create()
        {
            if (_readAppSettings.UseMockPrincipalSystem && _readAppSettings.MockPrincipalSystem == (PrincipalSystemType.Vision))
            {
                return _mockFactory.Create();
            }
            
            return _comFactory.Create();
        }
    }
}
