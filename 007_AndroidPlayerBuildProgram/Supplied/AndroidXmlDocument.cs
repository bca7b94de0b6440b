/*
 * Supplied: the program calls this class, which the repository does not have. It is written from
 * its callers: an Android resource XML file (such as styles.xml or strings.xml) that can be
 * patched and written back.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace AndroidPlayerBuildProgram
{
    class AndroidXmlDocument
    {
        readonly XmlDocument m_Document;

        AndroidXmlDocument(XmlDocument document)
        {
            m_Document = document;
        }

        public static AndroidXmlDocument Parse(string contents)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(contents);
            return new AndroidXmlDocument(document);
        }

        /// <summary>
        /// Sets the text of each &lt;<paramref name="tag"/> name="<paramref name="name"/>"&gt;
        /// element; when there is none, one is added to the root element.
        /// </summary>
        public void PatchStringRes(string tag, string name, string value)
        {
            var elements = m_Document.GetElementsByTagName(tag).Cast<XmlElement>().Where(e => e.GetAttribute("name") == name).ToList();
            if (elements.Count == 0)
            {
                var element = m_Document.CreateElement(tag);
                element.SetAttribute("name", name);
                m_Document.DocumentElement.AppendChild(element);
                elements.Add(element);
            }
            foreach (var element in elements)
                element.InnerText = value;
        }

        /// <summary>The &lt;style name="<paramref name="name"/>"&gt; element, or null.</summary>
        public XmlNode GetStyleNode(string name) =>
            m_Document.GetElementsByTagName("style").Cast<XmlElement>().FirstOrDefault(e => e.GetAttribute("name") == name);

        public string GetContents()
        {
            using var stream = new MemoryStream();
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                m_Document.Save(writer);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }
}
