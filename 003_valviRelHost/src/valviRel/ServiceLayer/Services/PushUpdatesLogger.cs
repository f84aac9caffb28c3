using System;
using Serilog;
using Serilog.Core;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;

namespace valviRel.ServiceLayer.Services
{
    /// <summary>
    /// Keeps its own rolling file (pushupdates{Date}.txt beside the program) of the pushed thread
    /// items that raise a notification, with how long each took to arrive.
    /// </summary>
    public class PushUpdatesLogger : IPushUpdatesLogger, IDisposable
    {
        private readonly Logger _logger;
        private readonly ISystemCalls _systemCalls;

        public PushUpdatesLogger(ISystemCalls systemCalls)
        {
            _systemCalls = systemCalls;
            _logger = new LoggerConfiguration()
                .WriteTo.RollingFile(systemCalls.GetFullPathRelativeToExecuting("pushupdates{Date}.txt"), fileSizeLimitBytes: 1024 * 1024, retainedFileCountLimit: 5)
                .CreateLogger();
        }

        /// <summary>
        /// Notifiable as PatientThreadService raises notifications: a patient's single response.
        /// </summary>
        public void AddUpdateToLogIfNotifiable(IPatientThreadTransportItem update, DateTime updateCreatedTime)
        {
            if (update is not PatientThreadItem<PatientThreadFloreyResponses> { Message.IsPatientSingleResponse: true })
                return;

            _logger.Information("Pushed item {ItemId} created {CreatedAt:o}, update sent {UpdateCreatedTime:o}, received after {Delay}",
                update.Id, update.CreatedAt, updateCreatedTime, _systemCalls.DateTimeNow.ToUniversalTime() - updateCreatedTime.ToUniversalTime());
        }

        public void Dispose() => _logger.Dispose();
    }
}
