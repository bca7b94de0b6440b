/*
 * Models the manifest's application element as one node of the editable tree. It holds a typed
 * attribute object for each supported setting, eight child lists (native libraries, libraries,
 * services, receivers, providers, meta-data, activities and activity aliases) and a single
 * Profileable child. The parameterless constructor builds the attributes through AttributeFactory
 * and registers each list with the base, so IsIncluded and child enumeration can see them. The
 * copy constructor, which Clone uses, rebuilds every list, the Profileable child and every
 * attribute against the new instance. AddMetaDataValue and AddMetaDataResource are shortcuts that
 * append a filled MetaData child.
 */
namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Sealed, so Clone can build exactly this type. The base receives the element name
    /// application, which GetName returns and GetUniqueName places before the ID.
    /// </summary>
    public sealed class Application : BaseElement
    {
        // when adding or updating an attribute or child element, use the same comment as google docs (https://developer.android.com/guide/topics/manifest/application-element)
        public sealed class AttributesContainer : BaseAttributesContainer
        {
            /// <summary>
            /// AddDefaultAttribute registers each property's object in the owning element's
            /// DefaultAttributes under its name. Setting a property's value therefore makes it
            /// count toward IsIncluded and GetAllAttributes. The properties are get-only and are
            /// assigned once, in one of the two constructors.
            /// </summary>
            public AttributeBoolean AllowTaskReparenting { get; }
            public AttributeBoolean AllowBackup { get; }
            public AttributeBoolean AllowClearUserData { get; }
            public AttributeBoolean AllowNativeHeapPointerTagging { get; }
            public AttributeString BackupAgent { get; }
            public AttributeBoolean BackupInForeground { get; }
            public AttributeString Banner { get; }
            public AttributeString DataExtractionRules { get; }
            public AttributeBoolean Debuggable { get; }
            public AttributeString Description { get; }
            public AttributeBoolean Enabled { get; }
            public AttributeBoolean ExtractNativeLibs { get; }
            public AttributeString FullBackupContent { get; }
            public AttributeBoolean FullBackupOnly { get; }
            /// <summary>
            /// GwpAsanMode and UiOptions are the only attributes typed by an enum; the copy
            /// constructor keeps the same generic argument so the clone stays typed.
            /// </summary>
            public AttributeEnumString<GwpAsanMode> GwpAsanMode { get; }
            public AttributeBoolean HasCode { get; }
            public AttributeBoolean HasFragileUserData { get; }
            public AttributeBoolean HardwareAccelerated { get; }
            public AttributeString Icon { get; }
            public AttributeBoolean IsGame { get; }
            public AttributeBoolean KillAfterRestore { get; }
            public AttributeBoolean LargeHeap { get; }
            public AttributeString Label { get; }
            public AttributeString Logo { get; }
            public AttributeString ManageSpaceActivity { get; }
            public AttributeString Name { get; }
            public AttributeString NetworkSecurityConfig { get; }
            public AttributeString Permission { get; }
            public AttributeBoolean Persistent { get; }
            public AttributeString Process { get; }
            public AttributeBoolean RestoreAnyVersion { get; }
            public AttributeBoolean RequestLegacyExternalStorage { get; }
            public AttributeString RequiredAccountType { get; }
            public AttributeBoolean ResizeableActivity { get; }
            public AttributeString RestrictedAccountType { get; }
            public AttributeString RoundIcon { get; }
            public AttributeBoolean SupportsRtl { get; }
            public AttributeString TaskAffinity { get; }
            public AttributeBoolean TestOnly { get; }
            public AttributeString Theme { get; }
            public AttributeEnumString<UIOptions> UiOptions { get; }
            public AttributeBoolean UsesCleartextTraffic { get; }
            public AttributeBoolean VmSafeMode { get; }

            /// <summary>
            /// Constructor for a fresh element: each AttributeFactory call creates an attribute
            /// bound to parent, and AddDefaultAttribute stores it in parent.DefaultAttributes keyed
            /// by its Name and hands it back. Dictionary.Add is used, so two calls yielding the
            /// same Name would throw ArgumentException; each property must map to a distinct
            /// attribute name.
            /// </summary>
            internal AttributesContainer(BaseElement parent)
                : base(parent)
            {
                AllowTaskReparenting = parent.AddDefaultAttribute(AttributeFactory.CreateAllowTaskReparenting(parent));
                AllowBackup = parent.AddDefaultAttribute(AttributeFactory.CreateAllowBackup(parent));
                AllowClearUserData = parent.AddDefaultAttribute(AttributeFactory.CreateAllowClearUserData(parent));
                AllowNativeHeapPointerTagging = parent.AddDefaultAttribute(AttributeFactory.CreateAllowNativeHeapPointerTagging(parent));
                BackupAgent = parent.AddDefaultAttribute(AttributeFactory.CreateBackupAgent(parent));
                BackupInForeground = parent.AddDefaultAttribute(AttributeFactory.CreateBackupInForeground(parent));
                Banner = parent.AddDefaultAttribute(AttributeFactory.CreateBanner(parent));
                DataExtractionRules = parent.AddDefaultAttribute(AttributeFactory.CreateDataExtractionRules(parent));
                Debuggable = parent.AddDefaultAttribute(AttributeFactory.CreateDebuggable(parent));
                Description = parent.AddDefaultAttribute(AttributeFactory.CreateDescription(parent));
                Enabled = parent.AddDefaultAttribute(AttributeFactory.CreateEnabled(parent));
                ExtractNativeLibs = parent.AddDefaultAttribute(AttributeFactory.CreateExtractNativeLibs(parent));
                FullBackupContent = parent.AddDefaultAttribute(AttributeFactory.CreateFullBackupContent(parent));
                FullBackupOnly = parent.AddDefaultAttribute(AttributeFactory.CreateFullBackupOnly(parent));
                GwpAsanMode = parent.AddDefaultAttribute(AttributeFactory.CreateGwpAsanMode(parent));
                HasCode = parent.AddDefaultAttribute(AttributeFactory.CreateHasCode(parent));
                HasFragileUserData = parent.AddDefaultAttribute(AttributeFactory.CreateHasFragileUserData(parent));
                HardwareAccelerated = parent.AddDefaultAttribute(AttributeFactory.CreateHardwareAccelerated(parent));
                Icon = parent.AddDefaultAttribute(AttributeFactory.CreateIcon(parent));
                IsGame = parent.AddDefaultAttribute(AttributeFactory.CreateIsGame(parent));
                KillAfterRestore = parent.AddDefaultAttribute(AttributeFactory.CreateKillAfterRestore(parent));
                LargeHeap = parent.AddDefaultAttribute(AttributeFactory.CreateLargeHeap(parent));
                Label = parent.AddDefaultAttribute(AttributeFactory.CreateLabel(parent));
                Logo = parent.AddDefaultAttribute(AttributeFactory.CreateLogo(parent));
                ManageSpaceActivity = parent.AddDefaultAttribute(AttributeFactory.CreateManageSpaceActivity(parent));
                Name = parent.AddDefaultAttribute(AttributeFactory.CreateName(parent));
                NetworkSecurityConfig = parent.AddDefaultAttribute(AttributeFactory.CreateNetworkSecurityConfig(parent));
                Permission = parent.AddDefaultAttribute(AttributeFactory.CreatePermission(parent));
                Persistent = parent.AddDefaultAttribute(AttributeFactory.CreatePersistent(parent));
                Process = parent.AddDefaultAttribute(AttributeFactory.CreateProcess(parent));
                RestoreAnyVersion = parent.AddDefaultAttribute(AttributeFactory.CreateRestoreAnyVersion(parent));
                RequestLegacyExternalStorage = parent.AddDefaultAttribute(AttributeFactory.CreateRequestLegacyExternalStorage(parent));
                RequiredAccountType = parent.AddDefaultAttribute(AttributeFactory.CreateRequiredAccountType(parent));
                ResizeableActivity = parent.AddDefaultAttribute(AttributeFactory.CreateResizeableActivity(parent));
                RestrictedAccountType = parent.AddDefaultAttribute(AttributeFactory.CreateRestrictedAccountType(parent));
                RoundIcon = parent.AddDefaultAttribute(AttributeFactory.CreateRoundIcon(parent));
                SupportsRtl = parent.AddDefaultAttribute(AttributeFactory.CreateSupportsRtl(parent));
                TaskAffinity = parent.AddDefaultAttribute(AttributeFactory.CreateTaskAffinity(parent));
                TestOnly = parent.AddDefaultAttribute(AttributeFactory.CreateTestOnly(parent));
                Theme = parent.AddDefaultAttribute(AttributeFactory.CreateTheme(parent));
                UiOptions = parent.AddDefaultAttribute(AttributeFactory.CreateUiOptions(parent));
                UsesCleartextTraffic = parent.AddDefaultAttribute(AttributeFactory.CreateUsesCleartextTraffic(parent));
                VmSafeMode = parent.AddDefaultAttribute(AttributeFactory.CreateVmSafeMode(parent));
            }

            /// <summary>
            /// Copy constructor used by Application(Application). Each new attribute is built from
            /// the source container's matching attribute but bound to the new parent. It is then
            /// registered in the new parent's DefaultAttributes, which the base copy constructor
            /// left empty. Both constructors must list the same properties, or the clone would lack
            /// one.
            /// </summary>
            internal AttributesContainer(BaseElement parent, AttributesContainer container)
                : base(parent, container)
            {
                AllowTaskReparenting = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.AllowTaskReparenting));
                AllowBackup = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.AllowBackup));
                AllowClearUserData = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.AllowClearUserData));
                AllowNativeHeapPointerTagging = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.AllowNativeHeapPointerTagging));
                BackupAgent = parent.AddDefaultAttribute(new AttributeString(parent, container.BackupAgent));
                BackupInForeground = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.BackupInForeground));
                Banner = parent.AddDefaultAttribute(new AttributeString(parent, container.Banner));
                DataExtractionRules = parent.AddDefaultAttribute(new AttributeString(parent, container.DataExtractionRules));
                Debuggable = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.Debuggable));
                Description = parent.AddDefaultAttribute(new AttributeString(parent, container.Description));
                Enabled = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.Enabled));
                ExtractNativeLibs = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.ExtractNativeLibs));
                FullBackupContent = parent.AddDefaultAttribute(new AttributeString(parent, container.FullBackupContent));
                FullBackupOnly = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.FullBackupOnly));
                GwpAsanMode = parent.AddDefaultAttribute(new AttributeEnumString<GwpAsanMode>(parent, container.GwpAsanMode));
                HasCode = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.HasCode));
                HasFragileUserData = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.HasFragileUserData));
                HardwareAccelerated = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.HardwareAccelerated));
                Icon = parent.AddDefaultAttribute(new AttributeString(parent, container.Icon));
                IsGame = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.IsGame));
                KillAfterRestore = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.KillAfterRestore));
                LargeHeap = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.LargeHeap));
                Label = parent.AddDefaultAttribute(new AttributeString(parent, container.Label));
                Logo = parent.AddDefaultAttribute(new AttributeString(parent, container.Logo));
                ManageSpaceActivity = parent.AddDefaultAttribute(new AttributeString(parent, container.ManageSpaceActivity));
                Name = parent.AddDefaultAttribute(new AttributeString(parent, container.Name));
                NetworkSecurityConfig = parent.AddDefaultAttribute(new AttributeString(parent, container.NetworkSecurityConfig));
                Permission = parent.AddDefaultAttribute(new AttributeString(parent, container.Permission));
                Persistent = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.Persistent));
                Process = parent.AddDefaultAttribute(new AttributeString(parent, container.Process));
                RestoreAnyVersion = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.RestoreAnyVersion));
                RequestLegacyExternalStorage = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.RequestLegacyExternalStorage));
                RequiredAccountType = parent.AddDefaultAttribute(new AttributeString(parent, container.RequiredAccountType));
                ResizeableActivity = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.ResizeableActivity));
                RestrictedAccountType = parent.AddDefaultAttribute(new AttributeString(parent, container.RestrictedAccountType));
                RoundIcon = parent.AddDefaultAttribute(new AttributeString(parent, container.RoundIcon));
                SupportsRtl = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.SupportsRtl));
                TaskAffinity = parent.AddDefaultAttribute(new AttributeString(parent, container.TaskAffinity));
                TestOnly = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.TestOnly));
                Theme = parent.AddDefaultAttribute(new AttributeString(parent, container.Theme));
                UiOptions = parent.AddDefaultAttribute(new AttributeEnumString<UIOptions>(parent, container.UiOptions));
                UsesCleartextTraffic = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.UsesCleartextTraffic));
                VmSafeMode = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.VmSafeMode));
            }
        }

        /// <summary>
        /// Creates an empty application element. Each AddElementsList call stores the typed list in
        /// its property and records the list's ToList result in the base's ElementLists, which
        /// IsIncluded and AllIncludedElements iterate. This registration order is the order those
        /// children are enumerated in. Profileable comes after all of them because it lives in
        /// DefaultElements.
        /// </summary>
        public Application()
            : base("application")
        {
            UsesNativeLibraryList = AddElementsList(new ElementsList<UsesNativeLibrary>(this));
            UsesLibraryList = AddElementsList(new ElementsList<UsesLibrary>(this));
            ServiceList = AddElementsList(new ElementsList<Service>(this));
            ReceiverList = AddElementsList(new ElementsList<Receiver>(this));
            ProviderList = AddElementsList(new ElementsList<Provider>(this));
            MetaDataList = AddElementsList(new ElementsList<MetaData>(this));
            ActivityList = AddElementsList(new ElementsList<Activity>(this));
            ActivityAliasList = AddElementsList(new ElementsList<ActivityAlias>(this));
            // Assigning through the Profileable setter marks the new element as a default child,
            // adds it to DefaultElements and clears its AlwaysInclude. It then counts toward
            // IsIncluded only once it gains a set attribute or an included child.
            Profileable = new Profileable();
            Attributes = new AttributesContainer(this);
        }

        /// <summary>
        /// Deep copy. The base copy constructor keeps the source's name and ID, builds custom
        /// attributes through ManifestUtils.CloneDictionary, builds custom elements as a new list
        /// from the source's, and leaves default attributes and default elements empty; this body
        /// refills them. Each CloneElementsList builds a list owned by this instance and registers
        /// it, in the same order as the fresh constructor, so the enumeration order matches the
        /// source.
        /// </summary>
        public Application(Application application)
            : base(application)
        {
            UsesNativeLibraryList = CloneElementsList(application.UsesNativeLibraryList);
            UsesLibraryList = CloneElementsList(application.UsesLibraryList);
            ServiceList = CloneElementsList(application.ServiceList);
            ReceiverList = CloneElementsList(application.ReceiverList);
            ProviderList = CloneElementsList(application.ProviderList);
            MetaDataList = CloneElementsList(application.MetaDataList);
            ActivityList = CloneElementsList(application.ActivityList);
            ActivityAliasList = CloneElementsList(application.ActivityAliasList);
            // The cloned Profileable goes through the setter, so it is registered in this
            // instance's DefaultElements, not the source's. m_Profileable is still null here, so
            // no previous element is removed.
            Profileable = ManifestUtils.CloneElement(application.Profileable);
            Attributes = new AttributesContainer(this, application.Attributes);
        }

        /// <summary>
        /// Overrides the base Clone so ICloneable.Clone and every BaseElement.Clone caller get a
        /// full Application with lists and attributes, not a plain BaseElement.
        /// </summary>
        internal override BaseElement Clone()
        {
            return new Application(this);
        }

        /// <summary>
        /// Appends a new MetaData child with its Name and Value attributes set. This method does
        /// not look for an existing entry with the same name, so AddMetaDataValue("a", "1")
        /// followed by AddMetaDataValue("a", "2") adds two MetaData elements.
        /// </summary>
        public void AddMetaDataValue(string name, string value)
        {
            var metaData = new MetaData();
            metaData.Attributes.Name.Set(name);
            metaData.Attributes.Value.Set(value);
            MetaDataList.AddElement(metaData);
        }

        /// <summary>
        /// Same as AddMetaDataValue, but this method sets Resource instead of Value on the new
        /// MetaData child.
        /// </summary>
        public void AddMetaDataResource(string name, string resource)
        {
            var metaData = new MetaData();
            metaData.Attributes.Name.Set(name);
            metaData.Attributes.Resource.Set(resource);
            MetaDataList.AddElement(metaData);
        }

        /// <summary>
        /// The setters are internal, so outside code edits a list's contents but cannot swap the
        /// list. A swapped-in list would not be the one whose ToList result was registered in
        /// ElementLists.
        /// </summary>
        public ElementsList<UsesNativeLibrary> UsesNativeLibraryList { get; internal set; }
        public ElementsList<UsesLibrary> UsesLibraryList { get; internal set; }
        public ElementsList<Service> ServiceList { get; internal set; }
        public ElementsList<Receiver> ReceiverList { get; internal set; }
        public ElementsList<Provider> ProviderList { get; internal set; }
        public ElementsList<MetaData> MetaDataList { get; internal set; }
        public ElementsList<Activity> ActivityList { get; internal set; }
        public ElementsList<ActivityAlias> ActivityAliasList { get; internal set; }
        /// <summary>
        /// Profileable is the only single child here. Its setter routes through SetDefaultElement,
        /// so replacing it removes the old element from DefaultElements by ID before adding the new
        /// one. Example: assigning B over A (A.GetID() == 5) removes ID 5, adds B, and marks B as
        /// default with AlwaysInclude false.
        /// </summary>
        public Profileable Profileable
        {
            get => m_Profileable;
            internal set => SetDefaultElement(ref m_Profileable, value);
        }
        /// <summary>
        /// Written only by reference inside SetDefaultElement, which keeps this field and
        /// DefaultElements in step.
        /// </summary>
        Profileable                       m_Profileable;

        /// <summary>
        /// Assigned in each constructor after the lists, so its attributes are bound to this
        /// instance.
        /// </summary>
        public AttributesContainer Attributes { get; }
    }
}
