/*
 * Models the data element as seven string attributes: scheme, host, port, three path forms and
 * MIME type, each registered as a default attribute. The fresh constructor obtains them from
 * AttributeFactory. The copy constructor builds each one from the source container's matching
 * attribute, bound to the new element, so both constructors must list the same seven.
 */
namespace Unity.Android.Gradle.Manifest
{
    public sealed class Data : BaseElement
    {
        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeString Scheme { get; }
            public AttributeString Host { get; }
            /// <summary>
            /// Port is held as a string like the others, so no numeric check happens here; a port
            /// such as 8080 is stored as text.
            /// </summary>
            public AttributeString Port { get; }
            public AttributeString Path { get; }
            public AttributeString PathPattern { get; }
            public AttributeString PathPrefix { get; }
            public AttributeString MimeType { get; }

            internal AttributesContainer(BaseElement parent)
                : base(parent)
            {
                // Each AddDefaultAttribute call keys DefaultAttributes by attribute name, so the
                // seven factory results must have distinct names or construction throws.
                Scheme = parent.AddDefaultAttribute(AttributeFactory.CreateScheme(parent));
                Host = parent.AddDefaultAttribute(AttributeFactory.CreateHost(parent));
                Port = parent.AddDefaultAttribute(AttributeFactory.CreatePort(parent));
                Path = parent.AddDefaultAttribute(AttributeFactory.CreatePath(parent));
                PathPattern = parent.AddDefaultAttribute(AttributeFactory.CreatePathPattern(parent));
                PathPrefix = parent.AddDefaultAttribute(AttributeFactory.CreatePathPrefix(parent));
                MimeType = parent.AddDefaultAttribute(AttributeFactory.CreateMimeType(parent));
            }

            internal AttributesContainer(BaseElement parent, AttributesContainer container)
                : base(parent, container)
            {
                Scheme = parent.AddDefaultAttribute(new AttributeString(parent, container.Scheme));
                Host = parent.AddDefaultAttribute(new AttributeString(parent, container.Host));
                Port = parent.AddDefaultAttribute(new AttributeString(parent, container.Port));
                Path = parent.AddDefaultAttribute(new AttributeString(parent, container.Path));
                PathPattern = parent.AddDefaultAttribute(new AttributeString(parent, container.PathPattern));
                PathPrefix = parent.AddDefaultAttribute(new AttributeString(parent, container.PathPrefix));
                MimeType = parent.AddDefaultAttribute(new AttributeString(parent, container.MimeType));
            }
        }

        public Data()
            : base("data")
        {
            Attributes = new AttributesContainer(this);
        }

        public Data(Data data)
            : base(data)
        {
            // The base copy constructor leaves DefaultAttributes empty, so this container is what
            // gives the clone its seven attributes.
            Attributes = new AttributesContainer(this, data.Attributes);
        }

        internal override BaseElement Clone()
        {
            return new Data(this);
        }

        public AttributesContainer Attributes { get; }
    }
}
