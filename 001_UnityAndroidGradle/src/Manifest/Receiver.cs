/*
 * Models a receiver element with eight typed attributes and two child lists, meta-data and intent
 * filters. The parameterless constructor starts an empty "receiver" element, creating the lists
 * and then the attributes against it. The copy constructor rebuilds both from a source element,
 * and Clone calls it so a copy can be made through a BaseElement reference.
 */
using System.Xml.Linq;

namespace Unity.Android.Gradle.Manifest
{
    public sealed class Receiver : BaseElement
    {
        public AttributesContainer Attributes { get; }
        public ElementsList<MetaData> MetaDataList { get; internal set; }
        public ElementsList<IntentFilter> IntentFilterList { get; internal set; }

        public Receiver() : base("receiver")
        {
            MetaDataList = AddElementsList(new ElementsList<MetaData>(this));
            IntentFilterList = AddElementsList(new ElementsList<IntentFilter>(this));
            Attributes = new AttributesContainer(this);
        }

        /// <summary>
        /// The lists are built from the source's through CloneElementsList before the attributes
        /// are rebuilt with this element, not the source, as their parent.
        /// </summary>
        public Receiver(Receiver receiver) : base(receiver)
        {
            MetaDataList = CloneElementsList(receiver.MetaDataList);
            IntentFilterList = CloneElementsList(receiver.IntentFilterList);
            Attributes = new AttributesContainer(this, receiver.Attributes);
        }

        internal override BaseElement Clone()
        {
            return new Receiver(this);
        }

        /// <summary>
        /// Each get-only property is set once per constructor; a property left out of either
        /// constructor would stay null on that path.
        /// </summary>
        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeBoolean DirectBootAware { get; }
            public AttributeBoolean Enabled { get; }
            public AttributeBoolean Exported { get; }
            public AttributeString Icon { get; }
            public AttributeString Label { get; }
            public AttributeString Name { get; }
            public AttributeString Permission { get; }
            public AttributeString Process { get; }

            /// <summary>
            /// Factory path: AttributeFactory creates each attribute for parent, and
            /// AddDefaultAttribute returns it typed for the property.
            /// </summary>
            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                DirectBootAware = parent.AddDefaultAttribute(AttributeFactory.CreateDirectBootAware(parent));
                Enabled = parent.AddDefaultAttribute(AttributeFactory.CreateEnabled(parent));
                Exported = parent.AddDefaultAttribute(AttributeFactory.CreateExported(parent));
                Icon = parent.AddDefaultAttribute(AttributeFactory.CreateIcon(parent));
                Label = parent.AddDefaultAttribute(AttributeFactory.CreateLabel(parent));
                Name = parent.AddDefaultAttribute(AttributeFactory.CreateName(parent));
                Permission = parent.AddDefaultAttribute(AttributeFactory.CreatePermission(parent));
                Process = parent.AddDefaultAttribute(AttributeFactory.CreateProcess(parent));
            }

            /// <summary>
            /// Copy path: every attribute is a new object seeded from the same-named attribute of
            /// container and owned by parent, using the same types as the factory path.
            /// </summary>
            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                DirectBootAware = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.DirectBootAware));
                Enabled = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.Enabled));
                Exported = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.Exported));
                Icon = parent.AddDefaultAttribute(new AttributeString(parent, container.Icon));
                Label = parent.AddDefaultAttribute(new AttributeString(parent, container.Label));
                Name = parent.AddDefaultAttribute(new AttributeString(parent, container.Name));
                Permission = parent.AddDefaultAttribute(new AttributeString(parent, container.Permission));
                Process = parent.AddDefaultAttribute(new AttributeString(parent, container.Process));
            }
        }
    }
}
