/*
 * Models the grant-uri-permission element with three string attributes, Path, PathPattern and
 * PathPrefix, each registered as a default attribute on the element. The copy constructor rebuilds
 * all three against the new instance, and Clone returns that copy as a full GrantUriPermission.
 */
namespace Unity.Android.Gradle.Manifest
{
    public sealed class GrantUriPermission : BaseElement
    {
        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeString Path { get; }
            public AttributeString PathPattern { get; }
            public AttributeString PathPrefix { get; }

            internal AttributesContainer(BaseElement parent)
                : base(parent)
            {
                // These use the same factory methods as Data's path attributes. Nothing here
                // requires any of them to be set; an attribute left without a value is left out of
                // GetAllAttributes.
                Path = parent.AddDefaultAttribute(AttributeFactory.CreatePath(parent));
                PathPattern = parent.AddDefaultAttribute(AttributeFactory.CreatePathPattern(parent));
                PathPrefix = parent.AddDefaultAttribute(AttributeFactory.CreatePathPrefix(parent));
            }

            internal AttributesContainer(BaseElement parent, AttributesContainer container)
                : base(parent, container)
            {
                Path = parent.AddDefaultAttribute(new AttributeString(parent, container.Path));
                PathPattern = parent.AddDefaultAttribute(new AttributeString(parent, container.PathPattern));
                PathPrefix = parent.AddDefaultAttribute(new AttributeString(parent, container.PathPrefix));
            }
        }

        public GrantUriPermission()
            : base("grant-uri-permission")
        {
            Attributes = new AttributesContainer(this);
        }

        public GrantUriPermission(GrantUriPermission grantUriPermission)
            : base(grantUriPermission)
        {
            Attributes = new AttributesContainer(this, grantUriPermission.Attributes);
        }

        internal override BaseElement Clone()
        {
            return new GrantUriPermission(this);
        }

        public AttributesContainer Attributes { get; }
    }
}
