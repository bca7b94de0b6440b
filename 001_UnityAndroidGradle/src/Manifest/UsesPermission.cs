/*
 * Models a uses-permission element with a string name, an integer maximum SDK version and no child
 * lists. The copy constructor rebuilds both attributes against the new element, and Clone calls
 * it.
 */
using System.Xml.Linq;

namespace Unity.Android.Gradle.Manifest
{
    public sealed class UsesPermission : BaseElement
    {
        public AttributesContainer Attributes { get; }

        public UsesPermission() : base("uses-permission")
        {
            Attributes = new AttributesContainer(this);
        }

        public UsesPermission(UsesPermission usesPermission) : base(usesPermission)
        {
            Attributes = new AttributesContainer(this, usesPermission.Attributes);
        }

        internal override BaseElement Clone()
        {
            return new UsesPermission(this);
        }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeString Name { get; }
            /// <summary>
            /// MaxSdkVersion is an AttributeInteger, and this class puts no bound on its value.
            /// </summary>
            public AttributeInteger MaxSdkVersion { get; }

            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                Name = parent.AddDefaultAttribute(AttributeFactory.CreateName(parent));
                MaxSdkVersion = parent.AddDefaultAttribute(AttributeFactory.CreateMaxSdkVersion(parent));
            }

            /// <summary>
            /// Copy path: each attribute is a new object seeded from container and owned by parent.
            /// A new attribute needs a line here and one in the factory path above.
            /// </summary>
            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                Name = parent.AddDefaultAttribute(new AttributeString(parent, container.Name));
                MaxSdkVersion = parent.AddDefaultAttribute(new AttributeInteger(parent, container.MaxSdkVersion));
            }
        }
    }
}
