/*
 * Writes an AndroidManifestFile tree back to an XmlDocument: first a declaration built from the
 * stored version, encoding and standalone values, then the manifest element and its descendants.
 * Each element is appended to its parent and its attributes are written. Namespaces come from
 * fixed android and tools URIs, or from xmlns: attributes declared on the element or its
 * ancestors. The serialize operator for the element's name then writes typed children, and custom
 * elements are written recursively. Null or excluded elements are skipped along with their
 * subtrees, and the manifest element's package attribute is not written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Unity.Android.Gradle.Manifest
{
    static class Serializer
    {
        const string k_AndroidXmlNamespace = "http://schemas.android.com/apk/res/android";
        const string k_AndroidToolsXmlNamespace = "http://schemas.android.com/tools";


        public static XmlDocument Serialize(AndroidManifestFile manifestFile)
        {
            if (manifestFile == null)
                throw new ArgumentNullException("Xml ManifestFile object cannot be null.");
            return SerializeManifestFileElement(manifestFile);
        }

        internal static void SerializeElement(XmlNode xmlParent, Dictionary<string, string> xmlnsDefinitions, BaseElement element, bool isCustomElement = false)
        {
            // Returning here also drops every descendant of an excluded element.
            if (element == null || !element.IsIncluded)
                return;

            if (xmlParent == null)
                throw new ArgumentNullException("XML parent cannot be null.");
            var xmlNode = AppendEmptyXmlElement(ref xmlParent, element.GetName());

            // Copied per element, so prefixes declared here reach this element's descendants but
            // not its parent or siblings. For example, xmlns:foo maps prefix foo to that
            // attribute's value, because Substring(6) strips the six characters of "xmlns:".
            var elementXmlnsDefinitions = xmlnsDefinitions.ToDictionary(xmlns => xmlns.Key, xmlns => xmlns.Value);
            foreach (var atr in element.DefaultAttributes)
            {
                if (atr.Key.StartsWith("xmlns:"))
                    elementXmlnsDefinitions[atr.Key.Substring(6)] = atr.Value.Value;
            }
            foreach (var atr in element.CustomAttributes)
            {
                if (atr.Key.StartsWith("xmlns:"))
                    elementXmlnsDefinitions[atr.Key.Substring(6)] = atr.Value.Value;
            }

            // Attributes are written before any child, so namespace prefixes used here resolve
            // against the map built just above.
            SerializeAttributes(ref xmlNode, elementXmlnsDefinitions, element);

            //Do not perform this for custom elements, they do not have any special serialize methods and will just fallback to the base serialization that has already been performed
            if (!isCustomElement)
            {
                // No null check is made, so every non-custom element name needs a serialize
                // operator.
                var sExec = OperatorFactory.GetOperator<ISerializable>(xmlNode.Name);
                sExec.Serialize(xmlNode, elementXmlnsDefinitions, element);
            }

            // Custom children go last, after anything the operator appended.
            foreach (var customElement in element.CustomElements)
            {
                SerializeElement(xmlNode, elementXmlnsDefinitions, customElement, true);
            }
        }

        internal static void SerializeElement<T>(XmlNode xmlParent, Dictionary<string, string> xmlnsDefinitions, ElementsList<T> elements)
            where T : BaseElement
        {
            foreach (var element in elements)
                SerializeElement(xmlParent, xmlnsDefinitions, element);
        }

        static void SerializeAttributes(ref XmlNode xmlNode, Dictionary<string, string> xmlnsDefinitions, BaseElement element)
        {
            foreach (var atr in element.DefaultAttributes)
            {
                // Unset default attributes are left out. Custom attributes get no such check, so a
                // null custom value reaches AppendNewXmlAttribute and throws.
                if (atr.Value.Value == null)
                    continue;

                if (xmlNode.Name == "manifest" && atr.Key == "package")
                    continue; // do not serialize the package attribute we will use it to set up the base folder for the package in the handler

                AppendNewXmlAttribute(ref xmlNode, xmlnsDefinitions, atr.Key, atr.Value.Value);
            }

            foreach (var atr in element.CustomAttributes)
            {
                // Do not serialize the custom package atr we will use it in the handler to generate the proper directory structure
                if (xmlNode.Name == "manifest" && atr.Key == "package")
                    continue;
                AppendNewXmlAttribute(ref xmlNode, xmlnsDefinitions, atr.Key, atr.Value.Value);
            }
        }

        static XmlDocument SerializeManifestFileElement(AndroidManifestFile manifestFile)
        {
            var xmlDoc = new XmlDocument();
            var xmlnsDefinitions = new Dictionary<string, string>();

            string version = manifestFile.Xml.DeclarationAttributes.Version.Get() ?? "1.0";
            string encoding = manifestFile.Xml.DeclarationAttributes.Encoding.Get() ?? "utf-8";
            // Standalone is read from the custom attribute the parser stores when the source
            // declaration had one.
            XmlDeclaration xmlDeclaration = xmlDoc.CreateXmlDeclaration(version, encoding, manifestFile.Xml.GetCustomAttribute("standalone").Value);
            // DocumentElement is still null here, so InsertBefore puts the declaration at the end
            // of the empty document, ahead of the manifest element appended next.
            xmlDoc.InsertBefore(xmlDeclaration, xmlDoc.DocumentElement);

            SerializeElement(xmlDoc, xmlnsDefinitions, manifestFile.Manifest);

            return xmlDoc;
        }

        static XmlNode AppendEmptyXmlElement(ref XmlNode xmlParent, string elementName)
        {
            if (elementName == null)
                throw new ArgumentNullException("Element name cannot be null.");
            // An XmlDocument has no OwnerDocument, so the root call falls back to the parent
            // itself.
            var xmlDoc = xmlParent.OwnerDocument ?? (xmlParent as XmlDocument);
            XmlElement xmlElement = xmlDoc.CreateElement(elementName);
            xmlParent.AppendChild(xmlElement);
            return xmlElement;
        }

        static void AppendNewXmlAttribute(ref XmlNode xmlParent, Dictionary<string, string> xmlnsDefinitions, string attributeName, string attributeValue)
        {
            if (attributeName == null)
                throw new ArgumentNullException("Attribute name cannot be null.");
            if (attributeValue == null)
                throw new ArgumentNullException("Attribute value cannot be null.");
            var xmlDoc = xmlParent.OwnerDocument ?? (xmlParent as XmlDocument);
            XmlAttribute xmlAttribute = xmlDoc.CreateAttribute(attributeName);
            // Unprefixed names keep the attribute created from the full name above, with no
            // namespace.
            var names = attributeName.Split(':');
            // we're dealing with custom atr
            if (names.Length > 1)
            {
                // android and tools map to fixed URIs, and xmlns keeps the plain attribute. Any
                // other prefix needs an xmlns declaration on this element or an ancestor, or the
                // call throws.
                switch (names[0])
                {
                    case "android":
                        xmlAttribute = xmlDoc.CreateAttribute(names[0], names[1], k_AndroidXmlNamespace);
                        break;
                    case "tools":
                        xmlAttribute = xmlDoc.CreateAttribute(names[0], names[1], k_AndroidToolsXmlNamespace);
                        break;
                    case "xmlns":
                        // NOP
                        break;
                    default:
                        if (xmlnsDefinitions.ContainsKey(names[0]))
                        {
                            xmlAttribute = xmlDoc.CreateAttribute(names[0], names[1], xmlnsDefinitions[names[0]]);
                        }
                        else
                        {
                            throw new ArgumentException("Trying to set attribute \"" + names[1] + "\" with unknown namespace \"" + names[0] + "\". To use this namespace add a custom xmlns attribute defining the namespace.");
                        }
                        break;
                }
            }
            xmlAttribute.Value = attributeValue;
            xmlParent.Attributes.Append(xmlAttribute);
        }
    }
}
