/*
 * Supplies the base factory's worker thread with a COM wrapper around an object created from the
 * registered ProgID "DesktopApi.DesktopApi", sharing this factory's logger.
 */
using System;
using Valvirel.Library.Extensions;
using valviRel.Domain;

namespace valviRel.SystemProvider.INPS.ApiWrapper
{
    public class VisionAccessCOMFactory : VisionAccessFactoryBase, IVisionAccessCOMFactory, IVisionAccessFactory
    {
        private readonly IVisionLogger _logger;

        public VisionAccessCOMFactory(IVisionLogger logger) : base(logger)
        {
            this._logger = logger;            
        }
        
        protected override IVisionComWrapper _CreateComWrapper()
        {
            // Passing true to GetTypeFromProgID makes an unregistered ProgID throw here; the base
            // class catches and logs that on its worker thread.
            return new VisionComWrapper(Activator.CreateInstance(Type.GetTypeFromProgID("DesktopApi.DesktopApi", true)), this._logger);
        }
    }
}
