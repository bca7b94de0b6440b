/*
 * Serializing side of a manifest tag operator. Serializer writes an element's attributes itself
 * and then lets the operator write the element's typed children under the element's XML node.
 */
using System.Collections.Generic;
using System.Xml;

namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Implemented by operators that can write the typed children of their tag to XML.
    /// </summary>
    interface ISerializable : IOperator
    {
        /// <summary>
        /// Writes the typed children of container under xmlParent, resolving namespace prefixes
        /// through xmlnsDefinitions.
        /// </summary>
        void Serialize(XmlNode xmlParent, Dictionary<string, string> xmlnsDefinitions, BaseElement container);
    }
}
