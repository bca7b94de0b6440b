/*
 * Models a path-permission element with three path attributes (exact, prefix and pattern) and
 * three permission attributes (general, read and write). A new element takes factory-made
 * attributes. A copy rebuilds all six from the source's attributes, bound to the new element.
 */
namespace Unity.Android.Gradle.Manifest
{
    public sealed class PathPermission : BaseElement
    {
        public AttributesContainer Attributes { get; }

        public PathPermission()
            : base("path-permission")
        {
            Attributes = new AttributesContainer(this);
        }

        public PathPermission(PathPermission pathPermission) : base(pathPermission)
        {
            Attributes = new AttributesContainer(this, pathPermission.Attributes);
        }

        override internal BaseElement Clone() { return new PathPermission(this); }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            /// <summary>
            /// All six attributes are AttributeString, so this class does not check that a path or
            /// permission name is well formed or that only one path form is set.
            /// </summary>
            public AttributeString Path { get; }
            public AttributeString PathPrefix { get; }
            public AttributeString PathPattern { get; }
            public AttributeString Permission { get; }
            public AttributeString ReadPermission { get; }
            public AttributeString WritePermission { get; }

            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                // The three path forms are created before the three permission attributes, and the
                // copy constructor keeps the same order.
                Path = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreatePath(parent));
                PathPrefix = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreatePathPrefix(parent));
                PathPattern = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreatePathPattern(parent));
                Permission = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreatePermission(parent));
                ReadPermission = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateReadPermission(parent));
                WritePermission = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateWritePermission(parent));
            }

            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                // Each copied attribute is a new object built from the source's attribute. If an
                // attribute is added to the constructor above but not here, that property stays
                // null in every copy.
                Path = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Path));
                PathPrefix = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.PathPrefix));
                PathPattern = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.PathPattern));
                Permission = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Permission));
                ReadPermission = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.ReadPermission));
                WritePermission = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.WritePermission));
            }
        }
    }
}
