/*
 * Models a permission-tree element with icon, label and name string attributes. A new element
 * takes factory-made attributes. A copy rebuilds each attribute from the source's, bound to the
 * new element.
 */
namespace Unity.Android.Gradle.Manifest
{
    public sealed class PermissionTree : BaseElement
    {
        public AttributesContainer Attributes { get; }

        public PermissionTree()
            : base("permission-tree")
        {
            Attributes = new AttributesContainer(this);
        }

        public PermissionTree(PermissionTree permissionTree) : base(permissionTree)
        {
            Attributes = new AttributesContainer(this, permissionTree.Attributes);
        }

        override internal BaseElement Clone() { return new PermissionTree(this); }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeString Icon { get; }
            public AttributeString Label { get; }
            public AttributeString Name { get; }

            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                // Name is a plain string here, so this class does not check its form.
                Icon = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateIcon(parent));
                Label = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateLabel(parent));
                Name = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateName(parent));
            }

            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                // The copy creates new attribute objects instead of sharing the source's. An
                // attribute left out here would stay null in every copy.
                Icon = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Icon));
                Label = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Label));
                Name = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Name));
            }
        }
    }
}
