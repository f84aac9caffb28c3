using System.Xml;

namespace AlnoLor
{
   /// <summary>
   /// Checks an answer of the interop service (or the appointment cache) before it is handed to the
   /// caller: no or malformed XML fails with outcome 0 and the reason as error; otherwise the
   /// answer's own Outcome and Error elements are taken when it has them (outcome 1 when it has
   /// none). The XML itself is left as it is. Returns the outcome.
   /// </summary>
   internal static class Validator
   {
      public static object ValidateXMLContent(ref object xml, ref object error, ref object outcome)
      {
         var document = new XmlDocument();
         try
         {
            document.LoadXml(xml?.ToString() ?? string.Empty);
         }
         catch (XmlException exception)
         {
            error = exception.Message;
            outcome = 0;
            return outcome;
         }

         var outcomeText = document.SelectSingleNode("//Outcome")?.InnerText;
         outcome = outcomeText == null ? 1 : int.TryParse(outcomeText, out var number) ? number : (object)outcomeText;
         error = document.SelectSingleNode("//Error")?.InnerText ?? string.Empty;
         return outcome;
      }
   }
}
