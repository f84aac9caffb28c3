/*
 * Appends an AttachmentData child holding a numbered placeholder to attachment entries in a
 * medical-record XmlDocument, changing it in place, then returns the whole document as text. The
 * two methods differ in how they find targets.
 */
using System.Xml;
using System.Xml.XPath;

namespace AlnoLor
{
    class Attachment
    {
        public string AddPhysicalAttachments(string attachmentPath, XmlDocument medicalRecordDoc)
        {
            XPathNavigator medicalRecordNav = medicalRecordDoc.CreateNavigator();
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(medicalRecordNav.NameTable);
            nsmgr.AddNamespace("eopen", "http://www.e-mis.com/emisopen/MedicalRecord");

            string path = "eopen:MedicalRecord/eopen:ConsultationList/eopen:Consultation/eopen:ElementList/eopen:ConsultationElement/eopen:Attachment";
            int count = 1;

            foreach (XPathNavigator att in medicalRecordNav.Select(path, nsmgr))
            {
                // Only attachments with an Address child get a placeholder, numbered 1, 2, … in
                // document order. The new element reuses the attachment's prefix and namespace.
                if (att.SelectSingleNode("eopen:Address", nsmgr) != null)
                {
                    att.AppendChildElement(att.Prefix, "AttachmentData", att.LookupNamespace(att.Prefix), "[[DATAGOESHERE" + count + "]]");
                    count++;
                }
            }

            return medicalRecordDoc.OuterXml;

        }

        public string AddPhysicalAttachments2(string attachmentPath, XmlDocument medicalRecordDoc)
        {
            int count = 1;

            // Matches Address by qualified name anywhere, and adds an unqualified element to its
            // parent.
            foreach (XmlNode address in medicalRecordDoc.GetElementsByTagName("Address"))
            {
                XmlElement altatecResponse = medicalRecordDoc.CreateElement("AttachmentData");
                altatecResponse.InnerText = "[[DATAGOESHERE" + count + "]]";
                address.ParentNode.AppendChild(altatecResponse);
                count++;
            }

            return medicalRecordDoc.OuterXml;

        }
    }
}
