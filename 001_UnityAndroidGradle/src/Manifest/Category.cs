/*
 * Models the category element, whose only typed attribute is Name. The copy constructor rebuilds
 * Name against the new instance, so the clone's attribute is owned by and registered in the clone.
 */
namespace Unity.Android.Gradle.Manifest
{
    public sealed class Category : BaseElement
    {
        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeString Name { get; }

            internal AttributesContainer(BaseElement parent)
                : base(parent)
            {
                Name = parent.AddDefaultAttribute(AttributeFactory.CreateName(parent));
            }

            /// <summary>
            /// Reads the source's Name but binds the copy to parent, filling the DefaultAttributes
            /// that the base copy constructor left empty.
            /// </summary>
            internal AttributesContainer(BaseElement parent, AttributesContainer container)
                : base(parent, container)
            {
                Name = parent.AddDefaultAttribute(new AttributeString(parent, container.Name));
            }
        }

        public Category()
            : base("category")
        {
            Attributes = new AttributesContainer(this);
        }

        public Category(Category category)
            : base(category)
        {
            Attributes = new AttributesContainer(this, category.Attributes);
        }

        internal override BaseElement Clone()
        {
            return new Category(this);
        }

        public AttributesContainer Attributes { get; }
    }
}
