/*
 * Reads localized strings from an XML file embedded in the assembly. It picks the element for the
 * current language from Tasks.getAslLanguage and returns the text of the child element named by
 * the key.
 */
using System;
using System.Xml;
using System.Reflection;
using System.IO;

namespace UninstallHPTCA
{
    class csSettings
    {
        private XmlDocument document;

        /// <summary>
        /// Retrieves the translations from XML file
        /// </summary>
        internal string getResourceTranslation(string strKey)
        {
            try
            {
                document = new XmlDocument();
                // The document is created fresh just above, so this check always passes and the
                // resource is parsed again on every call.
                if (document.ChildNodes.Count < 1)
                {
                    StreamReader sr = null;
                    using (Stream embeddedStr = Assembly.GetExecutingAssembly().GetManifestResourceStream("UninstallHPTCA.Installer_Localize.xml"))
                    {
                        sr = new StreamReader(embeddedStr);
                        document.LoadXml(sr.ReadToEnd());
                    }
                }
                // This is an XPath of the form "<language>/<key>", for example
                // "fr-FR/Instal_removing". A missing resource, language or key throws, and the
                // method returns an empty string.
                return document.DocumentElement.SelectSingleNode(Tasks.getAslLanguage() + "/" + strKey).InnerText;
            }
            catch
            {
                return "";
            }
        }
    }
}
