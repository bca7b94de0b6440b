/*
 * Models one provider element: fifteen typed attributes and four child lists, for meta-data, URI
 * permission grants, intent filters and path permissions. The parameterless constructor starts an
 * empty element named "provider". It creates each list against it and passes it through
 * AddElementsList, then builds the attributes. The copy constructor rebuilds the same shape from a
 * source element, and Clone routes to it. Both constructors must set every property, because a
 * get-only property left unassigned stays null.
 */
using System.Xml.Linq;

namespace Unity.Android.Gradle.Manifest
{
    public sealed class Provider : BaseElement
    {
        public AttributesContainer Attributes { get; }
        /// <summary>
        /// The child lists have internal setters, so code outside this assembly can change a list's
        /// contents but cannot replace the list object itself.
        /// </summary>
        public ElementsList<MetaData> MetaDataList { get; internal set; }
        public ElementsList<GrantUriPermission> GrantUriPermissionList { get; internal set; }
        public ElementsList<IntentFilter> IntentFilterList { get; internal set; }
        public ElementsList<PathPermission> PathPermissionList { get; internal set; }

        /// <summary>
        /// The string passed to the base is the element's name. Each list is built with this
        /// element as its owner, and the property stores whatever AddElementsList returns.
        /// </summary>
        public Provider() : base("provider")
        {
            MetaDataList = AddElementsList(new ElementsList<MetaData>(this));
            GrantUriPermissionList = AddElementsList(new ElementsList<GrantUriPermission>(this));
            IntentFilterList = AddElementsList(new ElementsList<IntentFilter>(this));
            PathPermissionList = AddElementsList(new ElementsList<PathPermission>(this));
            Attributes = new AttributesContainer(this);
        }

        /// <summary>
        /// The base receives the source first. Each child list is then built from the source's list
        /// by CloneElementsList. The attribute container is rebuilt with this new element, not the
        /// source, as parent.
        /// </summary>
        public Provider(Provider provider) : base(provider)
        {
            MetaDataList = CloneElementsList(provider.MetaDataList);
            GrantUriPermissionList = CloneElementsList(provider.GrantUriPermissionList);
            IntentFilterList = CloneElementsList(provider.IntentFilterList);
            PathPermissionList = CloneElementsList(provider.PathPermissionList);
            Attributes = new AttributesContainer(this, provider.Attributes);
        }

        /// <summary>
        /// Lets code that holds only a BaseElement copy a provider; the result is a new Provider
        /// made by the copy constructor.
        /// </summary>
        internal override BaseElement Clone()
        {
            return new Provider(this);
        }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            /// <summary>
            /// Authorities is the only array-valued attribute here, so the copy constructor must
            /// also build it as an AttributeStringArray.
            /// </summary>
            public AttributeStringArray Authorities { get; }
            public AttributeBoolean DirectBootAware { get; }
            public AttributeBoolean Enabled { get; }
            public AttributeBoolean Exported { get; }
            public AttributeBoolean GrantUriPermissions { get; }
            public AttributeString Icon { get; }
            public AttributeInteger InitOrder { get; }
            public AttributeString Label { get; }
            public AttributeBoolean Multiprocess { get; }
            public AttributeString Name { get; }
            public AttributeString Permission { get; }
            public AttributeString Process { get; }
            public AttributeString ReadPermission { get; }
            public AttributeBoolean Syncable { get; }
            public AttributeString WritePermission { get; }

            /// <summary>
            /// Factory path: AttributeFactory creates each attribute for the owning element, and
            /// parent.AddDefaultAttribute returns it typed for its property. A new attribute has to
            /// be added here and in the copy constructor below.
            /// </summary>
            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                Authorities = parent.AddDefaultAttribute(AttributeFactory.CreateAuthorities(parent));
                DirectBootAware = parent.AddDefaultAttribute(AttributeFactory.CreateDirectBootAware(parent));
                Enabled = parent.AddDefaultAttribute(AttributeFactory.CreateEnabled(parent));
                Exported = parent.AddDefaultAttribute(AttributeFactory.CreateExported(parent));
                GrantUriPermissions = parent.AddDefaultAttribute(AttributeFactory.CreateGrantUriPermissions(parent));
                Icon = parent.AddDefaultAttribute(AttributeFactory.CreateIcon(parent));
                InitOrder = parent.AddDefaultAttribute(AttributeFactory.CreateInitOrder(parent));
                Label = parent.AddDefaultAttribute(AttributeFactory.CreateLabel(parent));
                Multiprocess = parent.AddDefaultAttribute(AttributeFactory.CreateMultiprocess(parent));
                Name = parent.AddDefaultAttribute(AttributeFactory.CreateName(parent));
                Permission = parent.AddDefaultAttribute(AttributeFactory.CreatePermission(parent));
                Process = parent.AddDefaultAttribute(AttributeFactory.CreateProcess(parent));
                ReadPermission = parent.AddDefaultAttribute(AttributeFactory.CreateReadPermission(parent));
                Syncable = parent.AddDefaultAttribute(AttributeFactory.CreateSyncable(parent));
                WritePermission = parent.AddDefaultAttribute(AttributeFactory.CreateWritePermission(parent));
            }

            /// <summary>
            /// Copy path: each attribute is a new object built from the matching attribute in
            /// container but owned by parent, so the copy's properties point at objects distinct
            /// from the source's. Each type must match the factory path, since the property type
            /// fixes it.
            /// </summary>
            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                Authorities = parent.AddDefaultAttribute(new AttributeStringArray(parent, container.Authorities));
                DirectBootAware = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.DirectBootAware));
                Enabled = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.Enabled));
                Exported = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.Exported));
                GrantUriPermissions = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.GrantUriPermissions));
                Icon = parent.AddDefaultAttribute(new AttributeString(parent, container.Icon));
                InitOrder = parent.AddDefaultAttribute(new AttributeInteger(parent, container.InitOrder));
                Label = parent.AddDefaultAttribute(new AttributeString(parent, container.Label));
                Multiprocess = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.Multiprocess));
                Name = parent.AddDefaultAttribute(new AttributeString(parent, container.Name));
                Permission = parent.AddDefaultAttribute(new AttributeString(parent, container.Permission));
                Process = parent.AddDefaultAttribute(new AttributeString(parent, container.Process));
                ReadPermission = parent.AddDefaultAttribute(new AttributeString(parent, container.ReadPermission));
                Syncable = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.Syncable));
                WritePermission = parent.AddDefaultAttribute(new AttributeString(parent, container.WritePermission));
            }
        }
    }
}
