/*
 * Models a package element whose only attribute is a string name. A copy rebuilds that attribute
 * as a new object bound to the new element.
 */
namespace Unity.Android.Gradle.Manifest
{
    public sealed class Package : BaseElement
    {
        public AttributesContainer Attributes { get; }

        public Package()
            : base("package")
        {
            Attributes = new AttributesContainer(this);
        }

        public Package(Package package) : base(package)
        {
            Attributes = new AttributesContainer(this, package.Attributes);
        }

        override internal BaseElement Clone() { return new Package(this); }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeString Name { get; }

            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                Name = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateName(parent));
            }

            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                // The copied name is a new AttributeString built from the source's, so the copy
                // does not share the attribute object with the original.
                Name = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Name));
            }
        }
    }
}
