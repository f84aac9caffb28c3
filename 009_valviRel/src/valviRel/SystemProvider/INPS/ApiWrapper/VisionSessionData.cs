/*
 * Holds one Vision access object for a session and runs Vision calls through it, turning each
 * outcome into a SystemProviderResult. A caller sets the access data with SetPatientAccessData,
 * then calls PerformAction any number of times, then calls FinishSessionData to kill the worker
 * thread and drop the access object. PerformAction runs the call inside the access object's
 * DoWork, asks a callback for log data, and then either maps the raw result or returns a failure.
 */
using System;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using Serilog.Events;

namespace valviRel.SystemProvider.INPS.ApiWrapper
{
    public class VisionSessionData
    {
        private readonly IVisionLogger _logger;
        private VisionAccessData       _visionAccessData;

        public VisionSessionData(IVisionLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// False both when no access data has been set and when its creation did not succeed.
        /// </summary>
        public bool HasConnection => _visionAccessData?.SuccessfulCreation ?? false;

        public SystemProviderResult<T> PerformAction<TInter, T>(string              context,
                                                                Func<IVisionComWrapper, TInter> fnVision,
                                                                Func<VisionSessionData, TInter, VisionLogData> fnGetLogData,
                                                                Func<VisionSessionData, TInter, SystemProviderResult<T>> fnMapResult)
        {
            try
            {
                if (HasConnection == false)
                {
                    return SystemProviderResult.Error<T>("No Vision connection", MessageType.Vision);
                }

                // Captured by the lambda below, so it holds default until fnVision has run.
                TInter actionResult = default;
                _visionAccessData?.DoWork(access => { actionResult = fnVision(access); });

                var logdata = fnGetLogData(this, actionResult);
                // Null log data means there is no state check, and the raw result is mapped
                // directly.
                if (logdata == null)
                {
                    return fnMapResult(this, actionResult);
                }

                if(logdata.State == SystemProviderStateType.Valid)
                    return fnMapResult(this, actionResult);

                // Any state other than Valid is logged and returned as a failure with that state,
                // and fnMapResult is never called.
                _logger.LogOnce("Vision: {logData} - {context} - patient context", logdata, context);
                return SystemProviderResult.Fail<T>(logdata.State, logdata.VisionErrorMessage, MessageType.Vision);
            }
            catch (Exception ex)
            {
                // Exceptions from fnVision or from either callback end up here and come back as an
                // Error result instead of being rethrown.
                _logger.LogOnce(ex, "Vision: Exception in VisionApiWrapper.PerformAction: {context}", context);
                return SystemProviderResult.Error<T>(ex.Message, MessageType.Exception);
            }
        }

        public void SetPatientAccessData(VisionAccessData patientAccessData)
        {
            _visionAccessData = patientAccessData;
        }

        public void FinishSessionData()
        {
            PerformSafe.Action(() => _visionAccessData?.KillThread(), "Kill Vision Thread", LogEventLevel.Error);
            // Cleared after the kill attempt, so HasConnection reads false and later PerformAction
            // calls return the no-connection error.
            _visionAccessData = null;
        }
    }
}
