/*
 * Models a supports-gl-texture element with one string attribute, Name, and no child lists. The
 * copy constructor rebuilds that attribute against the new element, and Clone calls it.
 */
using System.Xml.Linq;

namespace Unity.Android.Gradle.Manifest
{
    public sealed class SupportsGlTexture : BaseElement
    {
        public AttributesContainer Attributes { get; }

        public SupportsGlTexture() : base("supports-gl-texture")
        {
            Attributes = new AttributesContainer(this);
        }

        public SupportsGlTexture(SupportsGlTexture supportsGlTexture) : base(supportsGlTexture)
        {
            Attributes = new AttributesContainer(this, supportsGlTexture.Attributes);
        }

        internal override BaseElement Clone()
        {
            return new SupportsGlTexture(this);
        }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeString Name { get; }

            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                Name = parent.AddDefaultAttribute(AttributeFactory.CreateName(parent));
            }

            /// <summary>
            /// Name is built as a new AttributeString from the source's Name, owned by parent
            /// rather than the source element.
            /// </summary>
            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                Name = parent.AddDefaultAttribute(new AttributeString(parent, container.Name));
            }
        }
    }
}
