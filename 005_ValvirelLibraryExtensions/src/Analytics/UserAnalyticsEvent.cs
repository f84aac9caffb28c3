/*
 * Builds analytics event names from an object name, an optional object type, an action and a
 * source. The factories on UserAnalyticsEvent and PatientAnalyticsEvent choose the source for the
 * caller: App for desktop, Web for web, Server for server. The two classes differ only in their
 * type and in which factories exist, and both share BaseAnalyticsEvent's naming.
 */
using System.Collections.Generic;

namespace Valvirel.Library.Extensions.Analytics
{
    public abstract class BaseAnalyticsEvent : IAnalyticsEvent
    {
        private readonly string _objectName;
        private readonly EventAction _action;
        private readonly EventSource _eventSource;
        private readonly EventObjectType? _objectType;

        protected BaseAnalyticsEvent(
            string objectName,
            EventAction action,
            EventSource eventSource,
            EventObjectType? objectType)
        {
            _objectName = objectName;
            _action = action;
            _eventSource = eventSource;
            _objectType = objectType;
        }

        /// <summary>
        /// Parts are taken in a fixed order: object name, object type, action, source. Null, empty
        /// or whitespace parts are dropped and the rest are joined with spaces. For example,
        /// ToolbarOption, Button, Click and App give "ToolbarOption Button Click App". Without an
        /// object type, "ToolbarOption Click App" is produced.
        /// </summary>
        public string GetName()
        {
            var nameComponents = new List<string>
            {
                _objectName,
                _objectType?.ToString(),
                _action.ToString(),
                _eventSource.ToString(),
            };

            return nameComponents
                .WhereNot(x => x.IsNullEmptyOrWhiteSpace())
                .ToJoinedWithSpace();
        }
    }

    /// <summary>
    /// The constructor is private, so instances come only from the factories, and each factory
    /// fixes the source.
    /// </summary>
    public class UserAnalyticsEvent : BaseAnalyticsEvent
    {
        public static UserAnalyticsEvent CreateForDesktop(
            string objectName,
            EventObjectType objectType,
            EventAction action
        ) => new UserAnalyticsEvent(objectName, action, EventSource.App, objectType);

        /// <summary>
        /// Overloads taking EventObjectName use the enum member's name as the object name.
        /// </summary>
        public static UserAnalyticsEvent CreateForDesktop(
            EventObjectName objectName,
            EventObjectType objectType,
            EventAction action
        ) => new UserAnalyticsEvent(objectName.ToString(), action, EventSource.App, objectType);

        /// <summary>
        /// With no object type, the type part is null and is left out of the name.
        /// </summary>
        public static UserAnalyticsEvent CreateForDesktop(
            EventObjectName objectName,
            EventAction action
        ) => new UserAnalyticsEvent(objectName.ToString(), action, EventSource.App);

        public static UserAnalyticsEvent CreateForDesktop(
            string objectName,
            EventAction action
        ) => new UserAnalyticsEvent(objectName, action, EventSource.App);

        public static UserAnalyticsEvent CreateForWeb(
            string objectName,
            EventObjectType objectType,
            EventAction action
        ) => new UserAnalyticsEvent(objectName, action, EventSource.Web, objectType);

        public static UserAnalyticsEvent CreateForWeb(
            EventObjectName objectName,
            EventObjectType objectType,
            EventAction action
        ) => new UserAnalyticsEvent(objectName.ToString(), action, EventSource.Web, objectType);

        /// <summary>
        /// Server events are created either with or without an object type.
        /// </summary>
        public static UserAnalyticsEvent CreateForServer(
            string objectName,
            EventAction action
        ) => new UserAnalyticsEvent(objectName,
            action,
            EventSource.Server);

        public static UserAnalyticsEvent CreateForServer(
            EventObjectName objectName,
            EventAction action
        ) => new UserAnalyticsEvent(objectName.ToString(),
            action,
            EventSource.Server);

        public static UserAnalyticsEvent CreateForServer(
            string objectName,
            EventObjectType objectType,
            EventAction action
        ) => new UserAnalyticsEvent(objectName, action, EventSource.Server, objectType);

        public static UserAnalyticsEvent CreateForServer(
            EventObjectName objectName,
            EventObjectType objectType,
            EventAction action
        ) => new UserAnalyticsEvent(objectName.ToString(), action, EventSource.Server, objectType);

        /// <summary>
        /// The object type defaults to null for the factories that omit it.
        /// </summary>
        private UserAnalyticsEvent(
            string objectName,
            EventAction action,
            EventSource eventSource,
            EventObjectType? objectType = null
        )
            : base(objectName, action, eventSource, objectType)
        {
        }

    }

    /// <summary>
    /// There are only server factories, but the constructor is public, so other sources can be
    /// given directly.
    /// </summary>
    public class PatientAnalyticsEvent : BaseAnalyticsEvent
    {
        public static PatientAnalyticsEvent CreateForServer(
            EventObjectName objectName,
            EventAction action
        ) => new PatientAnalyticsEvent(objectName.ToString(),
            action,
            EventSource.Server);

        public static PatientAnalyticsEvent CreateForServer(
            string objectName,
            EventAction action
        ) =>
            new PatientAnalyticsEvent(objectName,
                action,
                EventSource.Server);

        public static PatientAnalyticsEvent CreateForServer(
            string objectName,
            EventObjectType objectType,
            EventAction action
        ) => new PatientAnalyticsEvent(objectName,
            action,
            EventSource.Server, objectType);

        public static PatientAnalyticsEvent CreateForServer(
            EventObjectName objectName,
            EventObjectType objectType,
            EventAction action
        ) => new PatientAnalyticsEvent(objectName.ToString(),
            action,
            EventSource.Server, objectType);

        public PatientAnalyticsEvent(
            string objectName,
            EventAction action,
            EventSource eventSource,
            EventObjectType? objectType = null
        )
            : base(objectName, action, eventSource, objectType)
        {
        }
    }
}
