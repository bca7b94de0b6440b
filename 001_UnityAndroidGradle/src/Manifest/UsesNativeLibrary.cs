/*
 * Models a uses-native-library element with the same pair of attributes as uses-library, a name
 * and a required flag, under its own element name. Clone copies it through the copy constructor.
 */
using System.Xml.Linq;

namespace Unity.Android.Gradle.Manifest
{
    public sealed class UsesNativeLibrary : BaseElement
    {
        public AttributesContainer Attributes { get; }

        public UsesNativeLibrary() : base("uses-native-library")
        {
            Attributes = new AttributesContainer(this);
        }

        public UsesNativeLibrary(UsesNativeLibrary usesNativeLibrary) : base(usesNativeLibrary)
        {
            Attributes = new AttributesContainer(this, usesNativeLibrary.Attributes);
        }

        internal override BaseElement Clone()
        {
            return new UsesNativeLibrary(this);
        }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeString Name { get; }
            public AttributeBoolean Required { get; }

            /// <summary>
            /// Both attributes come from AttributeFactory for parent, and AddDefaultAttribute
            /// returns each one typed for its property.
            /// </summary>
            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                Name = parent.AddDefaultAttribute(AttributeFactory.CreateName(parent));
                Required = parent.AddDefaultAttribute(AttributeFactory.CreateRequired(parent));
            }

            /// <summary>
            /// Copy path: fresh attributes are seeded from container and owned by parent, so the
            /// copy holds its own attribute objects.
            /// </summary>
            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                Name = parent.AddDefaultAttribute(new AttributeString(parent, container.Name));
                Required = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.Required));
            }
        }
    }
}
