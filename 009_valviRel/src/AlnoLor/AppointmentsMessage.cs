using System;
using System.Xml;
using System.Net;

namespace AlnoLor
{
   /// <summary>
   /// Abstract class that is the base for 
   /// all message types used in the system.
   /// </summary>
   public abstract class AppointmentsMessage
   {
      public const string ROOT_NODE_NAME = "AptsMsg";

      //The session Id
      private long sessionId;
      
      //The source id
      private string sourceId;

      //The root node
      protected XmlElement rootNode;

      /// <summary>
      /// Returns the appointment action associated 
      /// with the message.
      /// </summary>
      public abstract AppointmentsAction MessageAction
      {
         get;
      }

      /// <summary>
      /// Abstract method that returns the message detail XML.
      /// </summary>
      /// <returns></returns>
      public abstract string GetMessageXml();

      /// <summary>
      /// The session identifier
      /// </summary>
      public long SessionId
      {
         get
         {
            return sessionId;
         }
      }

      /// <summary>
      /// Initializes a new instance of 
      /// AppointmentsMessage message.
      /// </summary>
      /// <param name="messageXml">The message XML</param>
      protected AppointmentsMessage(XmlDocument messageXml)
      {
         // The root element must be AptsMsg. A missing root, or a missing SessionId or ClientIP
         // attribute, throws.
         rootNode = messageXml[ROOT_NODE_NAME];

         sessionId = long.Parse(rootNode.Attributes["SessionId"].Value);
         sourceId = rootNode.Attributes["ClientIP"].Value;
      }

      /// <summary>
      /// Initializes a new instance of 
      /// AppointmentsMessage message.
      /// </summary>
      /// <param name="sessionId">The session identifier</param>
      protected AppointmentsMessage(long sessionId)
      {
         this.sessionId = sessionId;
      }

      /// <summary>
      /// Returns the appointment message action for the provided message.
      /// </summary>
      /// <param name="messageXml">The message to find the action for.</param>
      /// <returns>Returns the appointment action for the provided message.</returns>
      public static AppointmentsAction GetAction(XmlDocument messageXml)
      {
         // The Action attribute holds the enum's integer value. A non-numeric value throws
         // FormatException, while an undefined number still casts without error.
         return (AppointmentsAction)int.Parse(messageXml[ROOT_NODE_NAME].Attributes["Action"].Value);
      }

      public string Send()
      {
         // Builds the envelope by string formatting, so for session 12 and action 3 the output
         // starts with <AptsMsg SessionId="12" Action="3" ClientIP="...">. ClientIP is the first
         // address DNS returns for this host, and that may be an IPv6 address. GetMessageXml
         // output is inserted as is, so it must already be well-formed XML.
         return string.Format("<{0} SessionId=\"{1}\" Action=\"{2}\" ClientIP=\"{3}\">{4}</{0}>",
            ROOT_NODE_NAME,
            this.sessionId.ToString(),
            ((int)this.MessageAction).ToString(),
            Dns.GetHostAddresses(Dns.GetHostName())[0].ToString(),
            GetMessageXml());
      }

   }
}
