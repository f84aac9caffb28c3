/*
 * Stamps every log event with machine, application and identity properties, and provides extension
 * methods that register these enrichers through Enrich. The machine and application enrichers
 * fetch the application context once, in their constructors, and read its values on each event.
 * The identity enricher asks its provider for the user and organisation on every event. Every
 * property is written with AddOrUpdateProperty, so it replaces any property of the same name
 * already on the event.
 */
using System;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Logging
{
    public static class LogEnricherExtensions
    {
        /// <summary>
        /// Each method returns the result of config.With, so calls chain with other Enrich calls,
        /// as in LoggingProvider.
        /// </summary>
        public static LoggerConfiguration WithIdentity(this LoggerEnrichmentConfiguration config, IIdentityProvider identityProvider)
            => config.With(new IdentityLogEnricher(identityProvider));

        public static LoggerConfiguration WithApplicationData(this LoggerEnrichmentConfiguration config, IApplicationContextProvider applicationContextProvider)
            => config.With(new ApplicationDataEnricher(applicationContextProvider));

        public static LoggerConfiguration WithMachineData(this LoggerEnrichmentConfiguration config, ISystemCalls systemCalls, IApplicationContextProvider applicationContextProvider)
            => config.With(new MachineDataEnricher(systemCalls, applicationContextProvider));
    }

    public class MachineDataEnricher : ILogEventEnricher
    {
        /// <summary>
        /// Lazy - current windows user name is unchanging, so it is only resolved once
        /// </summary>
        private readonly Lazy<string> _lazyCurrentWindowsUserName;
        private readonly IApplicationContext _context;

        public MachineDataEnricher(ISystemCalls systemCalls, IApplicationContextProvider applicationContextProvider)
        {
            // The user name lookup is deferred until the first event. The default Lazy mode runs
            // the factory only once, even when several threads log their first event together.
            _lazyCurrentWindowsUserName = new Lazy<string>(systemCalls.CurrentWindowsUserNameSafe);
            // The context object is fetched once here, and each event reads MachineId from it when
            // it is enriched.
            _context = applicationContextProvider.GetContext();
        }

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("MachineIdentifier", _context.MachineId));

            // Reading Value runs the user name lookup on the first call and returns the cached
            // result on every later call.
            logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("WindowsUser", _lazyCurrentWindowsUserName.Value));
        }
    }

    public class ApplicationDataEnricher : ILogEventEnricher
    {
        private readonly IApplicationContext _context;

        public ApplicationDataEnricher(IApplicationContextProvider applicationContextProvider)
        {
            _context = applicationContextProvider.GetContext();
        }

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("ApplicationName", _context.ApplicationName));
            logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("ApplicationVersion", _context.ApplicationVersion));
            logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("ChainVersion", _context.ChainVersion));
            logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("UpdaterVersion", _context.UpdaterVersion));
            // ProcessKey is read from a static member of Entities.ApplicationContext, not from the
            // injected context, and is stored as a string.
            logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("ProcessKey", Entities.ApplicationContext.ProcessKey.ToString()));
        }
    }

    public class IdentityLogEnricher : ILogEventEnricher
    {
        private readonly IIdentityProvider _identityProvider;

        public IdentityLogEnricher(IIdentityProvider identityProvider)
        {
            _identityProvider = identityProvider;
        }

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // Both are requested on every event, so the properties reflect whatever the provider
            // returns at that moment.
            var user = _identityProvider.GetUser();
            var organisation = _identityProvider.GetOrganisation();

            logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("UserId", user.Id));

            logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("OrganisationId", organisation.ValviRelId));
            logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("OrganisationName", organisation.Name));
            logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("OrganisationCode", organisation.NationalCode));
        }
    }
}
