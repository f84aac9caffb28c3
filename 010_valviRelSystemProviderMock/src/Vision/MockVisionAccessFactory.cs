/*
 * Answers Vision API calls from XML files stored under Vision\MockData beside the executing
 * program. MockVisionAccessFactory supplies VisionMockApi to the base factory by overriding
 * _CreateComWrapper, and VisionMockApi resolves and reads each file through ISystemCalls.
 */
using Valvirel.Library.Extensions;
using valviRel.SystemProvider.INPS.ApiWrapper;
using Serilog;

namespace valviRel.SystemProvider.Mock.Vision
{
	public class MockVisionAccessFactory : VisionAccessFactoryBase, IVisionAccessMockFactory
	{
		private readonly ISystemCalls _systemCalls;

		public MockVisionAccessFactory(IVisionLogger logger, ISystemCalls systemCalls) : base (logger)
		{
			_systemCalls = systemCalls;
		}

		protected override IVisionComWrapper _CreateComWrapper()
		{
			return new VisionMockApi(_systemCalls);
		}
	}

	public class VisionMockApi : IVisionComWrapper
	{
		private readonly ISystemCalls _systemCalls;

		public VisionMockApi(ISystemCalls systemCalls)
		{
			_systemCalls = systemCalls;
		}
		public string GetServiceProperties()
		{
			return _GetContentsOrThrow(@"Vision\MockData\GetServiceProperties.xml");
		}

		/// <summary>
		/// Only methodName picks the file, so serviceVersion and serviceParams have no effect; for
		/// example, methodName "GetPatient" reads Vision\MockData\GetPatient.xml.
		/// </summary>
		public string InvokeService(string methodName, string serviceVersion, string serviceParams)
		{
			return _GetContentsOrThrow($@"Vision\MockData\{methodName}.xml");
		}

		private string _GetContentsOrThrow(string path)
		{
			var fileName = _systemCalls.GetFullPathRelativeToExecuting(path);

			if (!_systemCalls.FileExists(fileName))
			{
				Log.Error($"Expected mock data file {fileName} to exist");
				throw new System.InvalidOperationException();
			}

			return _systemCalls.FileReadAllText(fileName);
		}
	}
}
