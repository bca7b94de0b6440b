/*
 * Models a meta-data element with name, resource and value string attributes. A new element takes
 * factory-made attributes, and a copy rebuilds each one from the source's attribute, bound to the
 * new element.
 */
namespace Unity.Android.Gradle.Manifest
{
    public sealed class MetaData : BaseElement
    {
        public AttributesContainer Attributes { get; }

        public MetaData()
            : base("meta-data")
        {
            Attributes = new AttributesContainer(this);
        }

        public MetaData(MetaData metaData) : base(metaData)
        {
            Attributes = new AttributesContainer(this, metaData.Attributes);
        }

        override internal BaseElement Clone() { return new MetaData(this); }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeString Name { get; }
            public AttributeString Resource { get; }
            public AttributeString Value { get; }

            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                Name = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateName(parent));
                Resource = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateResource(parent));
                // All three are plain strings set independently, so this class does not enforce
                // that only one of resource and value is used.
                Value = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateValue(parent));
            }

            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                // Builds new attribute objects from the source and binds them to the copy. Keep
                // these three in step with the constructor above, or a property of the copy stays
                // null.
                Name = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Name));
                Resource = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Resource));
                Value = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Value));
            }
        }
    }
}
