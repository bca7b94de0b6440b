/*
 * Converts a tree of Gradle build-script elements to XML metadata and back. Serialization walks
 * blocks recursively into ElementMetaData nodes, then writes each node as an XML element with
 * attributes, nesting children under a single root element. Deserialization reads that XML back
 * into ElementMetaData and rebuilds the tree into a new file object, reusing existing default
 * blocks and properties where it can. New element IDs are assigned on rebuild, so each block keeps
 * a map from saved IDs to new IDs, and dependencies are linked only after all of that block's
 * children exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Unity.Android.Gradle
{
    /// <summary>
    /// There are two main serialized data structures for the Android Gradle project files: 1) the actual "build.gradle" files and 2) the associated ".meta" XML
    /// files. The meta files are used for keeping track of extra data about each element such as IDs and what the assign type is.
    /// </summary>
    internal static class AndroidGradleFileUtils
    {
        /// <summary>
        /// This data structure is used to keep track of extra data for an element in a Android Gradle file in order to maintain state correctly after a file is parsed.
        /// </summary>
        public class ElementMetaData
        {
            public uint ElementId; // Serialized to the XML "element-id" attribute.
            public string Name = null; // Serialized to the XML "name" attribute
            public AssignType Assign = AssignType.None; // Serialized to the XML "assign-type" attribute
            public string PropertyValue = null; // Serialized to the XML "property-value" attribute
            public string RawValue = null; // Serialized to the XML "raw-value" attribute
            public string BaseType = null; // Serialized to the XML "base-type" attribute
            public string Type = null; // Serialized to the XML "type" attribute
            public bool IsDefault = false; // Serialized to the XML "is-default" attribute
            public uint[] Dependencies = null; // Serialized to the XML "dependencies" attribute
            /// <summary>
            /// Written as nested element nodes, not as an attribute. It is null for properties,
            /// plain elements and raw blocks when built from live objects. The XML reader always
            /// sets it, to an empty array for leaves.
            /// </summary>
            public ElementMetaData[] Children = null;

            public ElementMetaData() { }

            /// <summary>
            /// BaseType is always the BaseBlock full name, which the rebuild requires before it
            /// accepts a node. Type holds the runtime class name, which is passed to
            /// ElementFactory.GetBlock when no default block matches.
            /// </summary>
            public ElementMetaData(BaseBlock block, List<ElementMetaData> children, bool isDefault)
            {
                Name = block.GetName();
                ElementId = block.GetID();
                RawValue = block.RawValue;
                BaseType = typeof(BaseBlock).FullName;
                Type = block.GetType().FullName;
                IsDefault = isDefault;
                Children = children?.ToArray();
                Dependencies = block.GetElementDependenciesIDs().ToArray();
            }

            /// <summary>
            /// PropertyValue is filled only when there is no raw value, so at most one of the two
            /// is written. BaseType is the literal BaseProperty, which the reader matches as a
            /// plain string rather than as a type name.
            /// </summary>
            public ElementMetaData(BaseProperty property, bool isDefault)
            {
                Name = property.GetName();
                ElementId = property.GetID();
                Assign = property.Assign;
                if (property.RawValue == null)
                    PropertyValue = property.GetValueAsString();
                RawValue = property.RawValue;
                BaseType = "BaseProperty";
                // Uses GetPropertyName, the same formatter the rebuild uses for its type check, so
                // the two strings can compare equal.
                Type = GetPropertyName(property.GetType());
                IsDefault = isDefault;
                Dependencies = property.GetElementDependenciesIDs().ToArray();
            }

            /// <summary>
            /// Plain elements keep only their raw text. Name stays null and IsDefault is always
            /// false.
            /// </summary>
            public ElementMetaData(Element element)
            {
                ElementId = element.GetID();
                RawValue = element.GetRaw();
                BaseType = typeof(Element).FullName;
                Type = typeof(Element).FullName;
                IsDefault = false;
                Dependencies = element.GetElementDependenciesIDs().ToArray();
            }
        }

        #region Serialization & Deserialization: GradleFiles.
        // Serialization followed by deserialization will result in a adequate recreation of the original Gradle file data structures.
        // Serialization and deserialization is done via an intermediate ElementMetaData data structure and meta-files inspired by
        // the Unity method of importing and exporting assets.

        /// <summary>
        /// Serialize a Android Gradle file (starting with the fileRoot block element) to an XML format.
        /// </summary>
        /// <param name="fileRoot">The starting point of an Android Gradle file.</param>
        /// <returns>Serialized object as an XML text.</returns>
        internal static string SerializeToXml(BaseBlock fileRoot)
        {
            ElementMetaData metaData = GetElementMetaData(fileRoot);
            return ObjectToXml(metaData);
        }

        private static ElementMetaData GetElementMetaData(BaseBlock block)
        {
            // A block is default when its parent lists it among DefaultElements. The file root has
            // no parent, so it is never default.
            bool isDefault = block.Parent != null && block.Parent.DefaultElements.Contains(block);
            // Got RawValue så kan man inte innehålla några element. USe that for serialization.
            if (block.RawValue != null)
                return new ElementMetaData(block, null, isDefault);

            var children = new List<ElementMetaData>();
            // The order of this list becomes the order of the XML child nodes, and the rebuild
            // appends non-default elements in that same order.
            foreach (var child in block.AllNonEmptyElements())
            {
                ElementMetaData childMetaData = null;
                // A child matching none of the three cases leaves childMetaData null and is
                // dropped below.
                switch (child)
                {
                    case BaseBlock childBlock:
                        childMetaData = GetElementMetaData(childBlock);
                        break;
                    case BaseProperty childProperty:
                        // Child properties are always marked default. The reader ignores IsDefault
                        // for properties and looks each one up with GetDefaultProperty either way.
                        childMetaData = new ElementMetaData(childProperty, true);
                        break;
                    case Element childElement:
                        childMetaData = new ElementMetaData(childElement);
                        break;
                }

                // Recursive so don't add null children such as remarks etcs.
                if (childMetaData != null)
                    children.Add(childMetaData);
            }

            return new ElementMetaData(block, children, isDefault);
        }

        /// <summary>
        /// Deserialize and create a Android Gradle file from an XML string created by the method SerializeToXml
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xmlString">String content in the XML format</param>
        /// <returns>The Android Gradle file</returns>
        /// <exception cref="Exception">Any type of error during parsing of the XML structure</exception>
        internal static T DeserializeGradleFile<T>(string xmlString)
            where T : BaseGradleFile, new()
        {
            var fileMetaData = XmlStringToElementMetaData<ElementMetaData>(xmlString);
            var gradleBlock = new T();
            // new T() gives the target whose default blocks and properties are looked up before
            // anything new is created.
            DeserializeFromElementMetaData(fileMetaData, gradleBlock);
            return gradleBlock;
        }

        private static void DeserializeFromElementMetaData(ElementMetaData elementMetaData, BaseElement element)
        {
            // The root and every nested block must carry the BaseBlock base type. Property and
            // plain-element nodes are handled in the parent's switch and never reach this check.
            if (elementMetaData.BaseType != typeof(BaseBlock).FullName)
                throw new ArgumentException("Only BaseBlock elements can be deserialized.");

            if (element is not BaseBlock currentBlock)
                throw new ArgumentException($"Expecting {element.GetType().FullName} but got {typeof(BaseBlock)} in XML");

            // If rawValue isn't null the block doesn't have any other children.
            if (elementMetaData.RawValue != null)
            {
                // A raw block is restored from its text alone. Its saved node has no children to
                // rebuild, and its own ID was already mapped by the parent.
                currentBlock.SetRaw(elementMetaData.RawValue);
                return;
            }

            // Original element id -> new element id
            var elementIdMap = new Dictionary<uint, uint>();
            // Children is never null here, because the XML reader always assigns an array,
            // possibly empty.
            foreach (var child in elementMetaData.Children)
            {
                switch (child.BaseType)
                {
                    // The case guards compare full type-name strings, so the XML must hold exactly
                    // the names the metadata constructors wrote.
                    case var blockBaseType when blockBaseType == typeof(BaseBlock).FullName:
                        {
                            BaseBlock childBlock = null;
                            // A non-default child skips this lookup and is always created and
                            // appended as a new block.
                            if (child.IsDefault)
                            {
                                // Try to fetch it from Defaults if it is a default child.
                                // The element isn't required to have any name (empty remarks will have no name).
                                if (string.IsNullOrEmpty(child.Name))
                                    childBlock = currentBlock.GetDefaultBlockByType(child.Type);
                                else
                                    childBlock = currentBlock.GetDefaultBlock(child.Name);
                            }

                            // Create dynamically created elements. A element could have been added/deleted in an update for instance, which could mean there
                            // is a difference between the serialized ".unityexp" file and the actual element structure inside Unity.
                            if (childBlock == null)
                            {
                                childBlock = ElementFactory.GetBlock(child.Type, child.Name);
                                if (childBlock != null)
                                    currentBlock.AddElement(childBlock);
                            }

                            // Lastly, if no type was defined, just create a basic block.
                            if (childBlock == null)
                            {
                                childBlock = new Block(child.Name);
                                currentBlock.AddElement(childBlock);
                            }

                            // Dictionary.Add throws if two siblings share a saved ID, so saved IDs
                            // must be unique among one block's children.
                            elementIdMap.Add(child.ElementId, childBlock.GetID());
                            // Recursion runs after the child is attached. Nested children fill
                            // their own ID map, so their dependencies never resolve across block
                            // levels.
                            DeserializeFromElementMetaData(child, childBlock);
                            break;
                        }

                    case "BaseProperty":
                        {
                            // Properties are matched only against this block's defaults, by name.
                            // The `as` cast gives null if the element found is not a BaseProperty.
                            var property = currentBlock.GetDefaultProperty(child.Name) as BaseProperty;

                            // Simple deal with an edge case with one problem: if the user has deleted the default "minifyEnabled" property
                            // and set it via a custom property instead, it cannot be restored. In that case, just assume it is a PropertyString.
                            if (property == null && child.Type == GetPropertyName(typeof(PropertyString)))
                            {
                                // Created with AssignType.None. SetPropertyValue below then
                                // applies the saved assign type.
                                property = new PropertyString(child.Name, AssignType.None);
                                currentBlock.AddElement(property);
                            }

                            if (property == null)
                            {
                                throw new Exception("Property " + child.Name + " not found. Custom properties are not supported");
                            }
                            elementIdMap.Add(child.ElementId, property.GetID());

                            var propertyName = GetPropertyName(property.GetType());
                            // Both names come from GetPropertyName. A default property whose class
                            // differs from the saved one throws here instead of receiving a value
                            // in the wrong format.
                            if (child.Type != propertyName)
                                throw new Exception("Type miss-match when parsing a property from meta data. Type declared in meta data: " + child.Type + ", actual property type: " + propertyName);

                            // We have to set the original type from the meta data otherwise we run the risk of getting a different assign type. If the element is a custom/dynamic element that has been created via code
                            // by AddProperty(propertyType) for instance.
                            SetPropertyValue(property, child);
                            break;
                        }

                    case var elementBaseType when elementBaseType == typeof(Element).FullName:
                        {
                            // Plain elements are never matched against defaults. Each one is
                            // created from its raw text and appended.
                            var newElement = new Element(child.RawValue);
                            elementIdMap.Add(child.ElementId, newElement.GetID());
                            currentBlock.AddElement(newElement);
                            break;
                        }

                    default:
                        // Any other base-type string stops the whole rebuild.
                        throw new InvalidOperationException("Element of type (" + child.BaseType + ") is not supported.");
                }
            }

            // Sort out element dependencies after all elements have been added to the block. At that point, the original ids have been replaced with new ids and can be mapped correctly.
            foreach (var child in elementMetaData.Children)
            {
                // Dependencies is null when the XML attribute was empty, which means the child has
                // no links.
                if (child.Dependencies == null)
                {
                    continue;
                }

                foreach (var dependencyId in child.Dependencies)
                {
                    // Every child got a map entry in the first pass, so this indexer finds it.
                    uint mappedId = elementIdMap[child.ElementId];
                    // Dependencies resolve only among siblings of one block, and an ID from
                    // another level is missing from this map and throws below. Example: saved
                    // child 7 depends on 3; if they are rebuilt as 12 and 9, element 12 gets
                    // AddElementDependency(9).
                    if (elementIdMap.TryGetValue(dependencyId, out uint mappedDependencyId))
                    {
                        currentBlock.GetElement(mappedId, true).AddElementDependency(mappedDependencyId);
                        continue;
                    }

                    throw new InvalidOperationException($"Dependency ID ({dependencyId}) not found in the map. Deserializing gradle file has failed.");
                }
            }
        }

        /// <summary>
        /// Namespace plus simple name. Example: class Foo in namespace A.B gives A.B.Foo. For a
        /// nested class this leaves out the outer class, unlike Type.FullName.
        /// </summary>
        private static string GetPropertyName(Type propertyType)
        {
            return propertyType.Namespace + "." + propertyType.Name;
        }

        /// <summary>
        /// Raw text takes precedence over a parsed value, matching the property constructor, which
        /// writes PropertyValue only when RawValue is null. A node with neither value throws.
        /// </summary>
        private static void SetPropertyValue(BaseProperty baseProperty, ElementMetaData elementMetaData)
        {
            if (elementMetaData.RawValue != null)
            {
                baseProperty.SetRaw(elementMetaData.RawValue, elementMetaData.Assign);
                return;
            }

            if (elementMetaData.PropertyValue == null)
                throw new Exception("Meta-data property value is not set for property " + elementMetaData.Name);

            baseProperty.SetValueFromString(elementMetaData.PropertyValue, elementMetaData.Assign);
        }

        #endregion Serialization & Deserialization: GradleFiles.

        #region XML utilities
        /// <summary>
        /// The document has no element yet, so DocumentElement is null. InsertBefore with a null
        /// reference node appends the declaration, and the root element is appended after it.
        /// </summary>
        private static string ObjectToXml(ElementMetaData metaData)
        {
            // create xml without root
            var document = new XmlDocument();
            XmlDeclaration xmlDeclaration = document.CreateXmlDeclaration("1.0", "UTF-8", null);
            XmlElement root = document.DocumentElement;
            document.InsertBefore(xmlDeclaration, root);

            XmlElement rootAssetSettingsElement = document.CreateElement("root");
            document.AppendChild(rootAssetSettingsElement);
            SetMetaDataXmlElement(document, rootAssetSettingsElement, metaData);
            // Reparsing through XDocument produces indented text.
            return XDocument.Parse(document.OuterXml).ToString();
        }

        /// <summary>
        /// All nine attributes are created first. property-value and raw-value are attached only
        /// when set, so a missing attribute in the XML stands for null.
        /// </summary>
        private static void SetMetaDataXmlElement(XmlDocument xmlDocument, XmlElement xmlElement, ElementMetaData elementMetaData)
        {
            XmlAttribute nameAttribute = xmlDocument.CreateAttribute("name");
            XmlAttribute idAttribute = xmlDocument.CreateAttribute("element-id");
            XmlAttribute assignTypeAttribute = xmlDocument.CreateAttribute("assign-type");
            XmlAttribute propertyValueAttribute = xmlDocument.CreateAttribute("property-value");
            XmlAttribute rawValueAttribute = xmlDocument.CreateAttribute("raw-value");
            XmlAttribute baseTypeAttribute = xmlDocument.CreateAttribute("base-type");
            XmlAttribute typeAttribute = xmlDocument.CreateAttribute("type");
            XmlAttribute isDefaultAttribute = xmlDocument.CreateAttribute("is-default");
            XmlAttribute dependenciesAttribute = xmlDocument.CreateAttribute("dependencies");

            nameAttribute.Value = elementMetaData.Name;
            idAttribute.Value = elementMetaData.ElementId.ToString();
            assignTypeAttribute.Value = elementMetaData.Assign.ToString();
            propertyValueAttribute.Value = elementMetaData.PropertyValue;
            rawValueAttribute.Value = elementMetaData.RawValue;
            baseTypeAttribute.Value = elementMetaData.BaseType;
            typeAttribute.Value = elementMetaData.Type;
            // Lower-cased to true or false. bool.TryParse on the read side accepts either case.
            isDefaultAttribute.Value = elementMetaData.IsDefault.ToString().ToLowerInvariant();
            // Example: dependencies {3, 5} give "3,5". An empty array gives an empty string, which
            // the reader turns back into null. Every metadata constructor fills Dependencies, so
            // the join always has an array.
            dependenciesAttribute.Value = string.Join<uint>(',', elementMetaData.Dependencies);

            xmlElement.Attributes.Append(nameAttribute);
            xmlElement.Attributes.Append(idAttribute);
            xmlElement.Attributes.Append(assignTypeAttribute);
            if (elementMetaData.PropertyValue != null)
                xmlElement.Attributes.Append(propertyValueAttribute);
            if (elementMetaData.RawValue != null)
                xmlElement.Attributes.Append(rawValueAttribute);
            xmlElement.Attributes.Append(typeAttribute);
            xmlElement.Attributes.Append(baseTypeAttribute);
            xmlElement.Attributes.Append(isDefaultAttribute);
            xmlElement.Attributes.Append(dependenciesAttribute);

            // Only blocks built with children continue past here. Properties, plain elements and
            // raw blocks end with no nested nodes.
            if (elementMetaData.Children == null)
                return;
            foreach (var child in elementMetaData.Children)
            {
                // Children are written in order as element nodes, and the reader restores them in
                // that order.
                XmlElement childElement = xmlDocument.CreateElement("element");
                xmlElement.AppendChild(childElement);
                SetMetaDataXmlElement(xmlDocument, childElement, child);
            }
        }

        /// <summary>
        /// Required attributes throw when missing or unparsable. Optional ones leave their field
        /// null. Children are read recursively, so one call on the root loads the whole tree.
        /// </summary>
        private static ElementMetaData SetElementMetaDataFromXml(XmlElement xmlElement)
        {
            var elementMetaData = new ElementMetaData();

            // Mandatory syntax
            if (!uint.TryParse(xmlElement.Attributes?["element-id"]?.Value, out uint elementId))
                throw new Exception("Failed to find element-id when parsing XmlDocument");
            // Parses the names written by AssignType.ToString(), with case-sensitive matching in
            // this overload.
            if (!Enum.TryParse(xmlElement.Attributes?["assign-type"]?.Value, out AssignType assignType))
                throw new Exception("Failed to find assign-type when parsing XmlDocument");
            var baseTypeAttribute = xmlElement.Attributes?["base-type"];
            if (baseTypeAttribute == null)
                throw new Exception("Failed to find base-type when parsing XmlDocument");
            var typeAttribute = xmlElement.Attributes?["type"];
            if (typeAttribute == null)
                throw new Exception("Failed to find type when parsing XmlDocument");
            if (!bool.TryParse(xmlElement.Attributes?["is-default"]?.Value, out bool isDefault))
                throw new Exception("Failed to find is-default when parsing XmlDocument");
            var dependenciesAttribute = xmlElement.Attributes?["dependencies"];
            if (dependenciesAttribute == null)
                throw new Exception("Failed to find dependencies when parsing XmlDocument");

            // Optional
            var propertyValueAttribute = xmlElement.Attributes?["property-value"];
            if (propertyValueAttribute != null)
                elementMetaData.PropertyValue = propertyValueAttribute.Value;
            var rawValueAttribute = xmlElement.Attributes?["raw-value"];
            if (rawValueAttribute != null)
                elementMetaData.RawValue = rawValueAttribute.Value;
            var nameAttribute = xmlElement.Attributes?["name"];
            if (nameAttribute != null)
                elementMetaData.Name = nameAttribute.Value;

            elementMetaData.ElementId = elementId;
            elementMetaData.Assign = assignType;
            elementMetaData.BaseType = baseTypeAttribute.Value;
            elementMetaData.Type = typeAttribute.Value;
            elementMetaData.IsDefault = isDefault;
            // An empty attribute leaves Dependencies null. Otherwise each comma-separated part
            // must parse as a uint. Example: "3,5" gives {3, 5}, while "3,,5" throws on the empty
            // part.
            if (!string.IsNullOrEmpty(dependenciesAttribute.Value))
            {
                elementMetaData.Dependencies = dependenciesAttribute.Value.Split(',')
                    .Select(dep =>
                    {
                        if (uint.TryParse(dep, out uint result))
                            return result;
                        throw new Exception("Failed to parse dependencies. Did not find positive integer value.");
                    }).ToArray();
            }

            var elementMetaDataChildren = new List<ElementMetaData>();
            // foreach casts each child node to XmlElement, so the XML must contain only element
            // child nodes under each element.
            foreach (XmlElement childElementXml in xmlElement.ChildNodes)
            {
                var childElementMetaData = SetElementMetaDataFromXml(childElementXml);
                elementMetaDataChildren.Add(childElementMetaData);
            }
            // Always an array, empty for leaves, which the rebuild loop iterates without a null
            // check.
            elementMetaData.Children = elementMetaDataChildren.ToArray();

            return elementMetaData;
        }

        private static ElementMetaData XmlStringToElementMetaData<T>(string xmlString)
        {
            var document = new XmlDocument();
            // With no resolver set, loading does not fetch external entities or DTD references.
            document.XmlResolver = null;
            document.LoadXml(xmlString);
            var rootAssetSettingsElement = document.DocumentElement;
            // The document element must be named root, as ObjectToXml writes it. Its attributes
            // describe the file block itself.
            if (rootAssetSettingsElement == null || rootAssetSettingsElement.Name != "root")
                throw new Exception("XML document did not contain root element.");

            return SetElementMetaDataFromXml(rootAssetSettingsElement);
        }
        #endregion XML utilities
    }
}
