/*
 * Models a service element with eleven typed attributes and two child lists, meta-data and intent
 * filters. The parameterless constructor starts an empty "service" element and fills the lists,
 * then the attributes, against it. The copy constructor rebuilds the lists through
 * CloneElementsList and the attributes against the new element, and Clone routes to it. Every
 * attribute property has to be set in both constructors, or it stays null on the path that skips
 * it.
 */
using System.Xml.Linq;

namespace Unity.Android.Gradle.Manifest
{
    public sealed class Service : BaseElement
    {
        public AttributesContainer Attributes { get; }
        /// <summary>
        /// Internal setters: outside this assembly the lists' contents can change, but the list
        /// objects cannot be replaced.
        /// </summary>
        public ElementsList<MetaData> MetaDataList { get; internal set; }
        public ElementsList<IntentFilter> IntentFilterList { get; internal set; }

        public Service() : base("service")
        {
            MetaDataList = AddElementsList(new ElementsList<MetaData>(this));
            IntentFilterList = AddElementsList(new ElementsList<IntentFilter>(this));
            Attributes = new AttributesContainer(this);
        }

        /// <summary>
        /// Copy order: the base gets the source first, then the lists are built, then the
        /// attributes, which take this new element as parent.
        /// </summary>
        public Service(Service service) : base(service)
        {
            MetaDataList = CloneElementsList(service.MetaDataList);
            IntentFilterList = CloneElementsList(service.IntentFilterList);
            Attributes = new AttributesContainer(this, service.Attributes);
        }

        /// <summary>
        /// Copies through the copy constructor, so a caller holding a BaseElement gets a Service of
        /// the same shape.
        /// </summary>
        internal override BaseElement Clone()
        {
            return new Service(this);
        }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeString Description { get; }
            public AttributeBoolean DirectBootAware { get; }
            public AttributeBoolean Enabled { get; }
            public AttributeBoolean Exported { get; }
            /// <summary>
            /// The only multi-valued attribute here, an AttributeEnumArray over
            /// ForegroundServiceType, which the copy constructor rebuilds with the same generic
            /// type.
            /// </summary>
            public AttributeEnumArray<ForegroundServiceType> ForegroundServiceType { get; }
            public AttributeString Icon { get; }
            public AttributeBoolean IsolatedProcess { get; }
            public AttributeString Label { get; }
            public AttributeString Name { get; }
            public AttributeString Permission { get; }
            public AttributeString Process { get; }

            /// <summary>
            /// Factory path: AttributeFactory makes each attribute for parent, and
            /// AddDefaultAttribute returns it typed for its property.
            /// </summary>
            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                Description = parent.AddDefaultAttribute(AttributeFactory.CreateDescription(parent));
                DirectBootAware = parent.AddDefaultAttribute(AttributeFactory.CreateDirectBootAware(parent));
                Enabled = parent.AddDefaultAttribute(AttributeFactory.CreateEnabled(parent));
                Exported = parent.AddDefaultAttribute(AttributeFactory.CreateExported(parent));
                ForegroundServiceType = parent.AddDefaultAttribute(AttributeFactory.CreateForegroundServiceType(parent));
                Icon = parent.AddDefaultAttribute(AttributeFactory.CreateIcon(parent));
                IsolatedProcess = parent.AddDefaultAttribute(AttributeFactory.CreateIsolatedProcess(parent));
                Label = parent.AddDefaultAttribute(AttributeFactory.CreateLabel(parent));
                Name = parent.AddDefaultAttribute(AttributeFactory.CreateName(parent));
                Permission = parent.AddDefaultAttribute(AttributeFactory.CreatePermission(parent));
                Process = parent.AddDefaultAttribute(AttributeFactory.CreateProcess(parent));
            }

            /// <summary>
            /// Copy path: each attribute is a new object seeded from the matching one in container
            /// and owned by parent, so the copy does not share attribute objects with the source.
            /// </summary>
            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                Description = parent.AddDefaultAttribute(new AttributeString(parent, container.Description));
                DirectBootAware = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.DirectBootAware));
                Enabled = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.Enabled));
                Exported = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.Exported));
                ForegroundServiceType = parent.AddDefaultAttribute(new AttributeEnumArray<ForegroundServiceType>(parent, container.ForegroundServiceType));
                Icon = parent.AddDefaultAttribute(new AttributeString(parent, container.Icon));
                IsolatedProcess = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.IsolatedProcess));
                Label = parent.AddDefaultAttribute(new AttributeString(parent, container.Label));
                Name = parent.AddDefaultAttribute(new AttributeString(parent, container.Name));
                Permission = parent.AddDefaultAttribute(new AttributeString(parent, container.Permission));
                Process = parent.AddDefaultAttribute(new AttributeString(parent, container.Process));
            }
        }
    }
}
