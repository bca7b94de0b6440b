/*
 * Models a permission-group element with description, icon, label and name string attributes. A
 * new element takes factory-made attributes. A copy rebuilds each attribute from the source's,
 * bound to the new element instead of sharing the source's objects.
 */
namespace Unity.Android.Gradle.Manifest
{
    public sealed class PermissionGroup : BaseElement
    {
        public AttributesContainer Attributes { get; }

        public PermissionGroup()
            : base("permission-group")
        {
            Attributes = new AttributesContainer(this);
        }

        public PermissionGroup(PermissionGroup permissionGroup) : base(permissionGroup)
        {
            Attributes = new AttributesContainer(this, permissionGroup.Attributes);
        }

        override internal BaseElement Clone() { return new PermissionGroup(this); }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeString Description { get; }
            public AttributeString Icon { get; }
            public AttributeString Label { get; }
            public AttributeString Name { get; }

            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                // Each attribute passes through the parent's AddDefaultAttribute, and the returned
                // object is kept as the typed property.
                Description = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateDescription(parent));
                Icon = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateIcon(parent));
                Label = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateLabel(parent));
                Name = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateName(parent));
            }

            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                // Copies build a new AttributeString from each source attribute. Keep these four
                // in step with the constructor above, or a property of the copy stays null.
                Description = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Description));
                Icon = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Icon));
                Label = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Label));
                Name = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Name));
            }
        }
    }
}
