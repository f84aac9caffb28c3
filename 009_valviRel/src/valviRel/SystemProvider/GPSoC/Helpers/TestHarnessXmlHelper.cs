/*
 * XmlSerializer helpers. ToXml serializes any object by its runtime type and re-indents the result
 * with one attribute per line. Deserialize turns a string into a T; on failure it logs once and
 * returns null instead of throwing. PipeMessageHandler relies on that null to skip messages it
 * cannot read.
 */
namespace valviRel.SystemProvider.GPSoC.Helpers;

using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using IAltatecGPSoCLogger = valviRel.SystemProvider.ALTATEC.GPSoC.IAltatecGPSoCLogger;

public static class TestHarnessXmlHelper
{
    private static string PrettyXml(string xmlString)
    {
        var stringBuilder = new StringBuilder();

        // Malformed input throws here. The output's XML declaration comes from the writer
        // settings, not from the input.
        var element = XElement.Parse(xmlString);

        var settings = new XmlWriterSettings
        {
            OmitXmlDeclaration = false,
            Indent = true,
            NewLineOnAttributes = true
        };

        using (var xmlWriter = XmlWriter.Create(stringBuilder, settings))
        {
            element.Save(xmlWriter);
        }

        return stringBuilder.ToString();
    }

    public static string ToXml<T>(this T typeObject)
    {
        // Uses the runtime type, so a null typeObject throws before serializing.
        var serializer = new XmlSerializer(typeObject.GetType());

        var stringBuilder = new StringBuilder();
        using (TextWriter textWriter = new StringWriter(stringBuilder))
        {
            serializer.Serialize(textWriter, typeObject);
        }

        return PrettyXml(stringBuilder.ToString());
    }

    public static T Deserialize<T>(string xml, IAltatecGPSoCLogger logger)
        where T : class
    {
        try
        {
            var xs = new XmlSerializer(typeof(T));
            using (TextReader textReader = new StringReader(xml))
            {
                // as T gives null when the root deserializes to another type. Any exception,
                // malformed XML included, is caught below.
                return xs.Deserialize(textReader) as T;
            }
        }
        catch (Exception e)
        {
            logger.LogOnce(e, $"Could not deserialize xml to: {typeof(T)}");
            return null;
        }
    }
}
