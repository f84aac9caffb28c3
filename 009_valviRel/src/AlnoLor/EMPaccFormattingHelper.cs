/*
 * Builds the XML request strings for a partner interop service. The integer-based FormatMessage
 * optionally adds a compress flag to the formatter, takes its formatted items as body content and
 * passes them to the string-based overload. That overload wraps the header fields, optional
 * credentials, method name and content in an EWDS envelope. AppointmentMessage builds a separate
 * appointment message that carries this host's address.
 */
using System;
using System.Linq;
using System.Text;

namespace AlnoLor
{
    using System.Net;
    
    internal static class EMPaccFormattingHelper
    {
        public static string FormatMessage(int cdb, string externalUserName, string interopFunction, PatientApiFormatter formatter, Guid ProductId, string username, string password, bool CompressData, string FileVersion, string MachineName)
        {
            // The flag is added before FormattedItems is read so that it is part of the content;
            // with a null formatter no flag is added.
            if(CompressData && formatter != null)
                formatter.Add(EmPaccConstants.Compress, CompressData.ToString());
            
            // A null formatter gives empty content, so the envelope still has an empty Content
            // element.
            var FormattedItems  = formatter == null ? string.Empty : formatter.FormattedItems;
            return FormatMessage(cdb.ToString(), externalUserName, interopFunction, FormattedItems, ProductId, username, password, FileVersion,MachineName);

        }

        public static string FormatMessage(string CDB, string externalUserName, string interopFunction,string messageContent, Guid ProductId, string username, string password, string FileVersion, string MachineName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<EWDS>");
            sb.Append("<RequestHeader>");
            // IMPORTant CDB here
            sb.AppendFormat("<CDB>{0}</CDB>", CDB);
            // Escape replaces XML special characters such as & and < so the value cannot break the
            // surrounding markup.
            sb.AppendFormat("<ExternalUserName>{0}</ExternalUserName>", System.Security.SecurityElement.Escape(externalUserName));
            // The key comes from the lowercased text form of the product Guid, so the same product
            // always yields the same key.
            sb.AppendFormat("<ExternalPartyKey>{0}</ExternalPartyKey>", MD5Helper.InsecureHash(ProductId.ToString().ToLower()));
            sb.AppendFormat("<APIVersion>{0}</APIVersion>", FileVersion ?? "UnKnown");
            sb.AppendFormat("<MachineName>{0}</MachineName>", MachineName ?? "UnKnown");
            // The Credentials block is written only when both username and password differ from
            // the empty string.
            if (username != string.Empty && password != string.Empty)
            {
                sb.Append("<Credentials>");
                sb.AppendFormat("<UserName>{0}</UserName>", System.Security.SecurityElement.Escape(username));
                sb.AppendFormat("<Password>{0}</Password>", System.Security.SecurityElement.Escape(password));
                sb.Append("</Credentials>");
            }
            sb.AppendFormat("<Service>{0}</Service>", "altatec:interop:partnerapi");
            sb.Append("</RequestHeader>");

            sb.Append("<RequestBody>");
            sb.Append("<RequestMethod>");
            sb.Append("<MethodDefinition>");
            sb.AppendFormat("<Name>{0}</Name>", interopFunction);
            sb.Append("<Version>1.0.0.0</Version>");
            sb.Append("</MethodDefinition>");

            sb.Append("<Content>");
            // The content is appended unescaped, so it must already be well-formed XML.
            sb.Append(messageContent);
            sb.Append("</Content>");

            sb.Append("</RequestMethod>");
            sb.Append("</RequestBody>");

            sb.Append("</EWDS>");
            
            return sb.ToString();
        }

        internal static string AppointmentMessage(string sessionId,string action, string slotId, string newId)
        {
            // Uses whichever address is listed first for the local host name; an empty result
            // makes the indexer throw.
            string HOST = Dns.GetHostAddresses(Dns.GetHostName())[0].ToString();
            string messageToSendFormat = "<AptsMsg SessionId=\"" + sessionId + "\" Action=\"" + action + "\" ClientIP=\"" + HOST + "\">" + 
                                            "<Slot Id=\"" + slotId + "\">" + "<NewId>" + newId + "</NewId></Slot></AptsMsg>";
            return messageToSendFormat;
        }
    }
}
