/*
 * Models a uses-feature element with three attributes: a name, a required flag and a GL ES version
 * held as a plain string. The copy constructor rebuilds them against the new element, and Clone
 * calls it.
 */
using System.Xml.Linq;

namespace Unity.Android.Gradle.Manifest
{
    public sealed class UsesFeature : BaseElement
    {
        public AttributesContainer Attributes { get; }

        public UsesFeature() : base("uses-feature")
        {
            Attributes = new AttributesContainer(this);
        }

        public UsesFeature(UsesFeature usesFeature) : base(usesFeature)
        {
            Attributes = new AttributesContainer(this, usesFeature.Attributes);
        }

        internal override BaseElement Clone()
        {
            return new UsesFeature(this);
        }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeString Name { get; }
            public AttributeBoolean Required { get; }
            /// <summary>
            /// GlEsVersion is an AttributeString, so this class checks no version format.
            /// </summary>
            public AttributeString GlEsVersion { get; }

            /// <summary>
            /// Factory path: each attribute comes from AttributeFactory for parent, typed by
            /// AddDefaultAttribute's return.
            /// </summary>
            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                Name = parent.AddDefaultAttribute(AttributeFactory.CreateName(parent));
                Required = parent.AddDefaultAttribute(AttributeFactory.CreateRequired(parent));
                GlEsVersion = parent.AddDefaultAttribute(AttributeFactory.CreateGlEsVersion(parent));
            }

            /// <summary>
            /// Copy path: each attribute is a new object seeded from container and owned by parent.
            /// </summary>
            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                Name = parent.AddDefaultAttribute(new AttributeString(parent, container.Name));
                Required = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.Required));
                GlEsVersion = parent.AddDefaultAttribute(new AttributeString(parent, container.GlEsVersion));
            }
        }
    }
}
