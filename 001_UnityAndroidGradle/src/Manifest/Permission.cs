/*
 * Models a permission element with five string attributes and one protection level held as an
 * enum-backed string attribute. New elements take factory-made attributes. A copy rebuilds each
 * attribute from the source's, bound to the new element.
 */
namespace Unity.Android.Gradle.Manifest
{
    public sealed class Permission : BaseElement
    {
        public AttributesContainer Attributes { get; }

        public Permission()
            : base("permission")
        {
            Attributes = new AttributesContainer(this);
        }

        public Permission(Permission permission) : base(permission)
        {
            Attributes = new AttributesContainer(this, permission.Attributes);
        }

        override internal BaseElement Clone() { return new Permission(this); }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeString Description { get; }
            public AttributeString Icon { get; }
            public AttributeString Label { get; }
            public AttributeString Name { get; }
            public AttributeString PermissionGroup { get; }
            /// <summary>
            /// ProtectionLevel is the only enum-typed attribute here and is held as
            /// AttributeEnumString over the ProtectionLevel enum, while the group it belongs to is
            /// a plain string name.
            /// </summary>
            public AttributeEnumString<ProtectionLevel> ProtectionLevel { get; }

            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                Description = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateDescription(parent));
                Icon = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateIcon(parent));
                Label = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateLabel(parent));
                Name = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateName(parent));
                // PermissionGroup is a plain string, so this class does not check that it matches
                // the name of any permission group declared in the manifest.
                PermissionGroup = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreatePermissionGroup(parent));
                ProtectionLevel = parent.AddDefaultAttribute<AttributeEnumString<ProtectionLevel>>(AttributeFactory.CreateProtectionLevel(parent));
            }

            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                // The copy constructor builds new attribute objects for all six attributes in the
                // same order as above. An attribute left out here would stay null in every copy.
                Description = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Description));
                Icon = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Icon));
                Label = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Label));
                Name = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Name));
                PermissionGroup = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.PermissionGroup));
                ProtectionLevel = parent.AddDefaultAttribute<AttributeEnumString<ProtectionLevel>>(new AttributeEnumString<ProtectionLevel>(parent, container.ProtectionLevel));
            }
        }
    }
}
