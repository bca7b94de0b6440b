/*
 * Turns an XmlDocument for an app manifest into an AndroidManifestFile tree. The top-level pass
 * reads the XML declaration and the manifest element. Each element is built by the parse operator
 * registered for its name, and every XML attribute is handed to SetCustomAttribute. A child
 * element becomes a typed child through that operator when the operator lists its name; otherwise
 * it becomes a custom element that keeps its name and attributes. Non-element nodes such as text
 * and comments are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Unity.Android.Gradle.Manifest
{
    static class Parser
    {
        public static AndroidManifestFile Parse(XmlDocument xmlDocument)
        {
            if (xmlDocument == null)
                throw new ArgumentNullException("Xml document cannot be null.");

            return ParseManifestFileElement(xmlDocument);
        }

        static void ParseAttributes(XmlElement xmlElement, BaseElement container)
        {
            if (xmlElement == null)
                throw new ArgumentNullException("Xml element cannot be null.");

            var atrs = xmlElement.Attributes;
            foreach (var atr in atrs)
            {
                var xmlAttr = atr as XmlAttribute;
                if (xmlAttr != null)
                    container.SetCustomAttribute(xmlAttr.Name, xmlAttr.Value);
            }
        }

        static BaseElement ParseElement(XmlElement xmlElement)
        {
            // parseOperator is used without a null check, so a name with no parse operator fails
            // here. Child elements only reach this point after their name appeared in the parent
            // operator's supported list.
            var parseOperator = OperatorFactory.GetOperator<IParseable>(xmlElement.Name);
            var element = parseOperator.CreateElement();
            ParseAttributes(xmlElement, element);
            ParseElementChildren(xmlElement, element, parseOperator);

            return element;
        }

        static void ParseElementChildren(XmlElement xmlElement, BaseElement parent, IParseable parentOperator)
        {
            if (!xmlElement.HasChildNodes)
                return;
            foreach (var xmlNodeObject in xmlElement.ChildNodes)
            {
                var xmlNode = xmlNodeObject as XmlNode;
                // Only element nodes are handled
                if (xmlNode == null || xmlNode.NodeType != XmlNodeType.Element)
                    continue;
                // A child is custom when the parent has no operator or does not list the child's
                // name, e.g. an unknown tag under a typed element.
                if (parentOperator == null || !parentOperator.GetSupportedChildrenNames().Contains(xmlNode.Name)) //This is a custom element
                {
                    // Stays null when the node has no attributes.
                    Dictionary<string, string> attributes = null;
                    if (xmlNode.Attributes != null && xmlNode.Attributes.Count > 0)
                    {
                        attributes = new Dictionary<string, string>();
                        foreach (var atr in xmlNode.Attributes)
                        {
                            attributes[((XmlAttribute)atr).Name] = ((XmlAttribute)atr).Value;
                        }
                    }
                    var customElement = parent.AddCustomElement(xmlNode.Name, attributes);
                    // The custom element's own children are parsed with the operator for its name.
                    // That operator may be null, in which case all of its descendants become
                    // custom elements too.
                    var customElementParentOperator = OperatorFactory.GetOperator<IParseable>(xmlNode.Name);
                    ParseElementChildren((XmlElement)xmlNode, customElement, customElementParentOperator);
                }
                else
                    parentOperator.SetChild(parent, ParseElement((XmlElement)xmlNode));
            }
        }

        static void ParseDeclaration(XmlDeclaration xmlDeclaration, AndroidManifestFile container)
        {
            if (xmlDeclaration == null)
                throw new ArgumentNullException("Xml declaration element cannot be null.");
            // An empty encoding or version falls back to utf-8 and 1.0. Standalone is stored only
            // when the declaration has one.
            container.Xml.DeclarationAttributes.Encoding.Set(string.IsNullOrEmpty(xmlDeclaration.Encoding) ? "utf-8" : xmlDeclaration.Encoding);
            container.Xml.DeclarationAttributes.Version.Set(string.IsNullOrEmpty(xmlDeclaration.Version) ? "1.0" : xmlDeclaration.Version);
            if (!string.IsNullOrEmpty(xmlDeclaration.Standalone))
                container.Xml.SetCustomAttribute("standalone", xmlDeclaration.Standalone);
        }

        static AndroidManifestFile ParseManifestFileElement(XmlNode xmlNode)
        {
            var manifestFile = new AndroidManifestFile();
            // A document with no child nodes yields a fresh AndroidManifestFile without parsing
            // anything.
            if (!xmlNode.HasChildNodes) return manifestFile;

            foreach (var xmlDocObject in xmlNode.ChildNodes)
            {
                var xmlNodeElement = xmlDocObject as XmlNode;
                if (xmlNodeElement == null) continue;
                switch (xmlNodeElement.NodeType)
                {
                    case XmlNodeType.XmlDeclaration:
                        ParseDeclaration((XmlDeclaration)xmlNodeElement, manifestFile);
                        break;
                    case XmlNodeType.Element:
                        // Only a top-level element named manifest is read and other root elements
                        // are ignored; if several match, the last one wins.
                        if (xmlNodeElement.Name.Equals("manifest"))
                            manifestFile.Manifest = (Manifest)ParseElement((XmlElement)xmlNodeElement);
                        break;
                }
            }
            return manifestFile;
        }
    }
}
