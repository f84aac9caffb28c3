/*
 * Holds shared data types for patient identity, subscriptions, system state and user logon. It
 * also provides a helper that turns any reference-type object into XML text and back with
 * XmlSerializer. The helper methods catch every exception: null or blank input and any serializer
 * failure all return null, so a caller cannot tell a failure from an absent value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;

namespace Altatec.TransactionIM.Client.Common
{
    [Serializable]
    public class PatientIdentifier
    {
        public string PatientIdentifierToken { get; set; }
        public PatientIdentificationType PatientIdentificationType { get; set; }
    }

    [Serializable]
    public class SubscriptionDetails
    {
        public Collection<SubscriptionItem> SubscriptionItems = new Collection<SubscriptionItem>();
        public UserDetails UserDetails { get; set; }
        public SystemState SystemState { get; set; }
    }

    [Serializable]
    public class SystemState
    {
        public List<PatientIdentifier> PatientIdentifiers { get; set; }

        private string _activeModule;
        public string ActiveModule
        {
            get => _activeModule;
            // Assigning null stores an empty string instead, so the getter returns null only if
            // the property was never set.
            set => _activeModule = value ?? string.Empty;
        }

        public bool IsSessionLocked { get; set; }
    }

    [Serializable]
    public class UserDetails
    {
        public string DisplayName;
        public UserLogOnDetails UserLogOnDetails;
    }

    [Serializable]
    public class UserLogOnDetails
    {
        public string SmartcardToken { get; set; }
        public string UserLogOnName { get; set; }
        /// <summary>
        /// Both flags treat null, empty and whitespace-only strings as absent.
        /// </summary>
        public bool HasUserLogOnName => !string.IsNullOrWhiteSpace(UserLogOnName);
        public bool HasSmartcardToken => !string.IsNullOrWhiteSpace(SmartcardToken);
    }

    public static class XmlHelper
    {
        public static string SerializeObjectToXmlString<T>(T value) where T : class
        {
            try
            {
                if (value == null)
                {
                    return null;
                }
                using StringWriter stringWriter = new();
                // The serializer is built for the static type T, so a derived object passed as its
                // base type works only if the base lists it with XmlInclude; otherwise the thrown
                // exception is caught and null is returned.
                var xmlSerializer = new XmlSerializer(typeof(T));
                xmlSerializer.Serialize(stringWriter, value);
                return stringWriter.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static T DeserializeObjectFromXmlString<T>(string value) where T : class
        {
            try
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    return null;
                }
                using StringReader stringReader = new(value);
                var xmlSerializer = new XmlSerializer(typeof(T));
                // The cast assumes the XML's root element matches T; a mismatched root makes
                // Deserialize throw, and the catch turns that into null.
                return (T)xmlSerializer.Deserialize(stringReader);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

}
