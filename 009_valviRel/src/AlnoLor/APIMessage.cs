/*
 * Parses a small XML-like string by hand, without an XML parser, into a message name and a flat
 * set of name/value pairs. The constructor runs PopulateMessageType, which reads the outer element
 * name and trims the shared xml field past it. When that name is PatientAPI, the wrapper is
 * stripped and the method runs again for the inner name. populateDictionary then consumes what is
 * left.
 */
using System;
using System.Collections.Generic;

namespace AlnoLor
{
   public class APIMessage
   {
      public bool IsPatientAPIMessage = false;
      public string MessageType;
      public Dictionary<string, string> Parameters = new Dictionary<string, string>();

      private string xml;

      public APIMessage(string inputString)
      {
         xml = inputString;
         PopulateMessageType();
         if (IsPatientAPIMessage)
            PopulateMessageType();
         populateDictionary();
      }

      /// <summary>
      /// Collects the first tag's characters up to a '&gt;' or '/' followed by '&lt;' or '&gt;';
      /// for "&lt;Foo&gt;&lt;A&gt;1&lt;/A&gt;&lt;/Foo&gt;" it stops at index 4, giving "Foo" and
      /// leaving "A&gt;1&lt;/A&gt;&lt;/Foo&gt;".
      /// </summary>
      private void PopulateMessageType()
      {
         int index = -1;
         string messageType = "";
         for (int i = 0; i <= xml.Length - 1; i++)
         {
            index = i;
            if (xml[i].ToString() == ">" || xml[i].ToString() == "/")
            {
               if (xml[i + 1].ToString() == "<")
                  break;
               else if (xml[i + 1].ToString() == ">")
                  break;
            }
            if (xml[i].ToString() != "<")
               messageType = messageType + xml[i].ToString();
         }
         if (messageType == "PatientAPI")
         {
            // On this pass MessageType stays unset; cutting at the closing tag and past the
            // opening tag leaves only the inner message.
            IsPatientAPIMessage = true;
            int closingTagStart = xml.IndexOf("</PatientAPI>");
            xml = xml.Remove(closingTagStart);
            xml = xml.Substring(index + 1);
            return;
         }
         MessageType = messageType;
         xml = xml.Substring(index + 2);
      }

      /// <summary>
      /// Reads a name up to '&gt;' and its value up to the next '&lt;', adds the pair, drops the
      /// used text and that closing tag, then restarts at -1. From "A&gt;1&lt;/A&gt;&lt;/Foo&gt;"
      /// it adds A = "1" and stops at "&lt;/". A repeated name makes Add throw.
      /// </summary>
      private void populateDictionary()
      {
         string param = "";
         string value = "";
         bool readingValue = false;
         int index = -1;
         while (xml.Length != 0)
         {
            if (index == -1 && xml.StartsWith("</", StringComparison.Ordinal))
               break;
            index++;
            if (!((xml[index].ToString() == "<" && value != null) && index > 0) &&
                (xml[index].ToString() != ">") &&
                (xml[index].ToString() != "/"))
            {
               if (xml[index].ToString() == "<")
                  continue;
               if (!readingValue)
                  param += xml[index].ToString();
               else
                  value += xml[index].ToString();
            }
            else
            {
               if ((xml[index + 1].ToString() != "<") && (xml[index + 1].ToString() != ">") && value == "")
               {
                  readingValue = true;
                  continue;
               }
               if (param != "")
               {
                  Parameters.Add(param, value);
                  string closingTag = "</" + param + ">";
                  xml = xml.Substring(index);
                  int closingTagStart = xml.IndexOf(closingTag);
                  if (closingTagStart != -1)
                     xml = xml.Remove(closingTagStart, closingTag.Length);
                  param = "";
                  value = "";
                  readingValue = false;
                  index = -1;
               }
            }
         }
      }
   }
}
