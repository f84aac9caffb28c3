/*
 * Builds patient access data backed by an in-process ALTATEC mock rather than a live connection.
 * Each factory creates one ALTATECMockPatientAccess in its constructor, and every CreateAccessData
 * call wraps that same instance in a new AltatecComWrapper, so any state the mock holds carries
 * across calls.
 */
using Valvirel.Library.Extensions;
using valviRel.Shared.MedicalRecord;
using valviRel.SystemProvider.ALTATEC;

namespace valviRel.SystemProvider.Mock.ALTATEC
{
	public class MockPatientAccessFactory : IPatientAccessMockFactory
	{
		private readonly ALTATECMockPatientAccess _altatecMockPatientAccess;

		/// <summary>
		/// Exposes the private constructor so a caller can disable the thread sleep and observe
		/// writes through fnOnWrite.
		/// </summary>
		public static MockPatientAccessFactory CreateTest(IConfigurationManagerHelper configurationManagerHelper, ISystemCalls systemCalls, IDrugProvider drugProvider, bool addThreadSleep, System.Action<FileRecordParams> fnOnWrite)
		{
			return new MockPatientAccessFactory(configurationManagerHelper, systemCalls, drugProvider, addThreadSleep, fnOnWrite);
		}

		/// <summary>
		/// Defaults to addThreadSleep true and no write callback.
		/// </summary>
		public MockPatientAccessFactory(IConfigurationManagerHelper configurationManagerHelper, ISystemCalls systemCalls, IDrugProvider drugProvider) : this(configurationManagerHelper, systemCalls, drugProvider, true, null)
		{ }

		private MockPatientAccessFactory(IConfigurationManagerHelper configurationManagerHelper, ISystemCalls systemCalls, IDrugProvider drugProvider, bool addThreadSleep, System.Action<FileRecordParams> fnOnWrite)
		{
			_altatecMockPatientAccess = new ALTATECMockPatientAccess(configurationManagerHelper, systemCalls, drugProvider, addThreadSleep, fnOnWrite);
		}

		public SystemProviderResult<PatientAccessData> CreateAccessData() =>
			SystemProviderResult.Create(new PatientAccessData("Mock", new AltatecComWrapper(_altatecMockPatientAccess), () => { }));
	}
}
