/*
 * Immutable record of one notification: when it happened, along with its header and its message
 * text, all set once in the constructor.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace valviRel.SystemProvider.ALTATEC.GPSoC
{
    public class NotificationInfo
    {
        public NotificationInfo(DateTime time, string notificationHeader, string notificationMessage)
        {
            Time = time;
            NotificationHeader = notificationHeader;
            NotificationMessage = notificationMessage;
        }

        public DateTime Time { get;  }

        public string NotificationHeader { get; }

        public string NotificationMessage { get; }
    }
}
