/*
 * Models a uses-library element with a name, a required flag and no child lists. The copy
 * constructor rebuilds both attributes against the new element, and Clone calls it so a
 * BaseElement reference can be copied.
 */
using System.Xml.Linq;

namespace Unity.Android.Gradle.Manifest
{
    public sealed class UsesLibrary : BaseElement
    {
        public AttributesContainer Attributes { get; }

        public UsesLibrary() : base("uses-library")
        {
            Attributes = new AttributesContainer(this);
        }

        public UsesLibrary(UsesLibrary usesLibrary) : base(usesLibrary)
        {
            Attributes = new AttributesContainer(this, usesLibrary.Attributes);
        }

        internal override BaseElement Clone()
        {
            return new UsesLibrary(this);
        }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeString Name { get; }
            public AttributeBoolean Required { get; }

            /// <summary>
            /// Factory path: each attribute comes from AttributeFactory for parent, and
            /// AddDefaultAttribute returns it typed for its property.
            /// </summary>
            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                Name = parent.AddDefaultAttribute(AttributeFactory.CreateName(parent));
                Required = parent.AddDefaultAttribute(AttributeFactory.CreateRequired(parent));
            }

            /// <summary>
            /// Copy path: new attribute objects are seeded from container and owned by parent.
            /// </summary>
            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                Name = parent.AddDefaultAttribute(new AttributeString(parent, container.Name));
                Required = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.Required));
            }
        }
    }
}
