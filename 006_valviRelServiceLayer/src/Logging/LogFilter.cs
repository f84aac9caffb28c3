/*
 * A Serilog filter that passes only the first event for each key, built from the level, the
 * message template text and the exception, and drops every later match. Keys are kept for the
 * lifetime of the filter instance and never removed. The extension method adds the filter to a
 * logger configuration.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace valviRel.ServiceLayer.Logging {
    public static class LogFilterExtensions {
        /// <summary>
        /// With&lt;T&gt; creates a new SingleLogFilter, so each call adds a separate filter with
        /// its own set of seen keys.
        /// </summary>
        public static LoggerConfiguration WithSingleRaise(this LoggerFilterConfiguration config) {
            // For each type of message and exception; log only once
            return config.With<SingleLogFilter>();
        }
    }

    /// <summary>
    /// Logs each type of messages only once
    /// </summary>
    public class SingleLogFilter : ILogEventFilter {
        private readonly object _lock = new object();
        
        /// <summary>
        /// The set is replaced as a whole under the lock, so an unlocked read in IsEnabled always
        /// sees either the old or the new set, never a half-updated one.
        /// </summary>
        private ImmutableHashSet<SingleLogKey> _mapRaisedKeys = ImmutableHashSet<SingleLogKey>.Empty;

        /// <summary>
        /// Only the template text counts, not property values: two Warning events from the template
        /// "User {Id} failed" with Id 1 and Id 2 share a key, so the second is dropped.
        /// </summary>
        public bool IsEnabled(LogEvent logEvent) {
            var key = GetKey(logEvent);

            // Quick double-check
            if (_mapRaisedKeys.Contains(key)) return false;

            lock (_lock) {
                // Checked again inside the lock because another thread may have added the same key
                // after the unlocked check; without this, both threads could return true.
                if (_mapRaisedKeys.Contains(key)) return false;

                _mapRaisedKeys = _mapRaisedKeys.Add(key);
                return true;
            }
        }

        public static SingleLogKey GetKey(LogEvent logEvent) => new SingleLogKey(
            logLevel        : logEvent.Level, 
            messageTemplate: logEvent.MessageTemplate, 
            exception      : logEvent.Exception
        );

        public class SingleLogKey : IEquatable<SingleLogKey> {
            private readonly Lazy<int> _lazyHashCode;

            public SingleLogKey(
                LogEventLevel    logLevel, 
                MessageTemplate  messageTemplate,
                Exception        exception
            ) {
                LogLevel        = logLevel;
                MessageTemplate = messageTemplate;
                Exception       = exception;

                // The hash is computed on the first GetHashCode call and reused after that.
                _lazyHashCode = LazyHelper.Create(_BuildHashCode, true);
            }

            public LogEventLevel LogLevel { get ; }
            
            public MessageTemplate  MessageTemplate { get ; }

            public Exception Exception { get ; }

            public bool Equals(SingleLogKey other) {
                if (ReferenceEquals(null, other))
                    return false;
                
                if (ReferenceEquals(this, other))
                    return true;

                return LogLevel == other.LogLevel
                    && MessageTemplate.Text.Equals(other.MessageTemplate.Text)
                    && _ExceptionEquals(Exception, other.Exception);
            }

            public override bool Equals(object obj) {
                if (ReferenceEquals(null, obj))
                    return false;
                
                if (ReferenceEquals(this, obj))
                    return true;
                
                if (obj.GetType() != GetType())
                    return false;
                
                return Equals((SingleLogKey) obj);
            }

            public override int GetHashCode() => _lazyHashCode.Value;
            
            /// <summary>
            /// Only the exception's type is hashed, so keys that differ only in exception text
            /// share a hash and are told apart by Equals.
            /// </summary>
            private int _BuildHashCode() => 
                (
                    ((int) LogLevel * 397) 
                    ^ MessageTemplate.Text.GetHashCode()
                ) * 397 ^ _ExceptionHashCode(Exception);

            
            private bool _ExceptionEquals(Exception ex1, Exception ex2) {
                if (null == ex1 || null == ex2)
                    return ex1 == ex2;

                // ToString includes the message and the stack trace, so the same exception type
                // thrown from another place counts as a new key.
                return ex1.GetType() == ex2.GetType() && ex1.ToString() == ex2.ToString();
            }

            private static int _ExceptionHashCode(Exception exception) => 
                exception?.GetType().GetHashCode() ?? 0;

            
            /// <summary>
            /// The static object.Equals handles nulls itself before it calls the overridden Equals,
            /// so comparing null keys does not throw.
            /// </summary>
            public static bool operator ==(SingleLogKey left,  SingleLogKey right) => Equals(left,  right);
            public static bool operator !=(SingleLogKey left,  SingleLogKey right) => !Equals(left, right);
        }
    }
}
