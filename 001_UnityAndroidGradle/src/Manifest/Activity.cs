/*
 * Models one activity entry of the manifest: a fixed set of typed attributes, two child lists
 * (intent filters and metadata) and a single Layout child, all hooked onto the element through
 * BaseElement helpers. A new Activity first adds its two lists, then a default Layout, then every
 * attribute produced by AttributeFactory. The copy constructor follows the same order, but
 * rebuilds each part from a source activity and attaches it to the new element. The metadata
 * helpers append entries to MetaDataList, and GetLauncherIntentFilter searches IntentFilterList
 * for the filter that carries the launcher category.
 */
using System.Linq;

namespace Unity.Android.Gradle.Manifest
{
    public sealed class Activity : BaseElement
    {
        /// <summary>
        /// Keeps one typed handle per activity attribute. Each handle is built with the owning
        /// element as parent and passed through that element's AddDefaultAttribute, and the
        /// property stores whatever that call returns. Adding a property here needs a matching line
        /// in both constructors below; an auto-property that neither constructor assigns stays
        /// null.
        /// </summary>
        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeBoolean                AllowEmbedded              { get; }
            public AttributeBoolean                AllowTaskReparenting       { get; }
            public AttributeBoolean                AlwaysRetainTaskState      { get; }
            public AttributeBoolean                AutoRemoveFromRecents      { get; }
            public AttributeString                 Banner                     { get; }
            public AttributeBoolean                ClearTaskOnLaunch          { get; }
            public AttributeEnumString<ColorMode>  ColorMode                  { get; }
            /// <summary>
            /// Unlike the other enum-valued attributes, which use AttributeEnumString, this one is
            /// an AttributeEnumArray over ConfigChanges, and the copy constructor must rebuild it
            /// with that same type.
            /// </summary>
            public AttributeEnumArray<ConfigChanges> ConfigChanges            { get; }
            public AttributeBoolean                DirectBootAware            { get; }
            public AttributeEnumString<DocumentLaunchMode> DocumentLaunchMode { get; }
            public AttributeBoolean                Enabled                    { get; }
            public AttributeBoolean                ExcludeFromRecents         { get; }
            public AttributeBoolean                Exported                   { get; }
            public AttributeBoolean                FinishOnTaskLaunch         { get; }
            public AttributeBoolean                HardwareAccelerated        { get; }
            public AttributeString                 Icon                       { get; }
            public AttributeBoolean                Immersive                  { get; }
            public AttributeString                 Label                      { get; }
            public AttributeEnumString<LaunchMode> LaunchMode                 { get; }
            public AttributeEnumString<LockTaskMode> LockTaskMode             { get; }
            /// <summary>
            /// MaxRecents and MaxAspectRatio are the only numeric attributes in this container: one
            /// integer and one float.
            /// </summary>
            public AttributeInteger                MaxRecents                 { get; }
            public AttributeFloat                  MaxAspectRatio             { get; }
            public AttributeBoolean                Multiprocess               { get; }
            public AttributeString                 Name                       { get; }
            public AttributeBoolean                NoHistory                  { get; }
            public AttributeString                 ParentActivityName         { get; }
            public AttributeEnumString<PersistableMode> PersistableMode       { get; }
            public AttributeString                 Permission                 { get; }
            public AttributeString                 Process                    { get; }
            public AttributeBoolean                RelinquishTaskIdentity     { get; }
            public AttributeBoolean                ResizeableActivity         { get; }
            public AttributeEnumString<ScreenOrientation> ScreenOrientation   { get; }
            public AttributeBoolean                ShowForAllUsers            { get; }
            public AttributeBoolean                StateNotNeeded             { get; }
            public AttributeBoolean                SupportsPictureInPicture   { get; }
            public AttributeString                 TaskAffinity               { get; }
            public AttributeString                 Theme                      { get; }
            public AttributeEnumString<UIOptions>  UiOptions                  { get; }
            public AttributeEnumString<WindowSoftInputMode> WindowSoftInputMode { get; }

            /// <summary>
            /// Used for a brand-new element. Each attribute starts from its own AttributeFactory
            /// creator, given this element, before going through AddDefaultAttribute. The order of
            /// these lines fixes the order in which the attributes reach AddDefaultAttribute, and
            /// the copy constructor below lists them in the same order.
            /// </summary>
            internal AttributesContainer(BaseElement parent): base(parent)
            {
                AllowEmbedded          = parent.AddDefaultAttribute(AttributeFactory.CreateAllowEmbedded(parent));
                AllowTaskReparenting   = parent.AddDefaultAttribute(AttributeFactory.CreateAllowTaskReparenting(parent));
                AlwaysRetainTaskState  = parent.AddDefaultAttribute(AttributeFactory.CreateAlwaysRetainTaskState(parent));
                AutoRemoveFromRecents  = parent.AddDefaultAttribute(AttributeFactory.CreateAutoRemoveFromRecents(parent));
                Banner                 = parent.AddDefaultAttribute(AttributeFactory.CreateBanner(parent));
                ClearTaskOnLaunch      = parent.AddDefaultAttribute(AttributeFactory.CreateClearTaskOnLaunch(parent));
                ColorMode              = parent.AddDefaultAttribute(AttributeFactory.CreateColorMode(parent));
                ConfigChanges          = parent.AddDefaultAttribute(AttributeFactory.CreateConfigChanges(parent));
                DirectBootAware        = parent.AddDefaultAttribute(AttributeFactory.CreateDirectBootAware(parent));
                DocumentLaunchMode     = parent.AddDefaultAttribute(AttributeFactory.CreateDocumentLaunchMode(parent));
                Enabled                = parent.AddDefaultAttribute(AttributeFactory.CreateEnabled(parent));
                ExcludeFromRecents     = parent.AddDefaultAttribute(AttributeFactory.CreateExcludeFromRecents(parent));
                Exported               = parent.AddDefaultAttribute(AttributeFactory.CreateExported(parent));
                FinishOnTaskLaunch     = parent.AddDefaultAttribute(AttributeFactory.CreateFinishOnTaskLaunch(parent));
                HardwareAccelerated    = parent.AddDefaultAttribute(AttributeFactory.CreateHardwareAccelerated(parent));
                Icon                   = parent.AddDefaultAttribute(AttributeFactory.CreateIcon(parent));
                Immersive              = parent.AddDefaultAttribute(AttributeFactory.CreateImmersive(parent));
                Label                  = parent.AddDefaultAttribute(AttributeFactory.CreateLabel(parent));
                LaunchMode             = parent.AddDefaultAttribute(AttributeFactory.CreateLaunchMode(parent));
                LockTaskMode           = parent.AddDefaultAttribute(AttributeFactory.CreateLockTaskMode(parent));
                MaxRecents             = parent.AddDefaultAttribute(AttributeFactory.CreateMaxRecents(parent));
                MaxAspectRatio         = parent.AddDefaultAttribute(AttributeFactory.CreateMaxAspectRatio(parent));
                Multiprocess           = parent.AddDefaultAttribute(AttributeFactory.CreateMultiprocess(parent));
                Name                   = parent.AddDefaultAttribute(AttributeFactory.CreateName(parent));
                NoHistory              = parent.AddDefaultAttribute(AttributeFactory.CreateNoHistory(parent));
                ParentActivityName     = parent.AddDefaultAttribute(AttributeFactory.CreateParentActivityName(parent));
                PersistableMode        = parent.AddDefaultAttribute(AttributeFactory.CreatePersistableMode(parent));
                Permission             = parent.AddDefaultAttribute(AttributeFactory.CreatePermission(parent));
                Process                = parent.AddDefaultAttribute(AttributeFactory.CreateProcess(parent));
                RelinquishTaskIdentity = parent.AddDefaultAttribute(AttributeFactory.CreateRelinquishTaskIdentity(parent));
                ResizeableActivity     = parent.AddDefaultAttribute(AttributeFactory.CreateResizeableActivity(parent));
                ScreenOrientation      = parent.AddDefaultAttribute(AttributeFactory.CreateScreenOrientation(parent));
                ShowForAllUsers        = parent.AddDefaultAttribute(AttributeFactory.CreateShowForAllUsers(parent));
                StateNotNeeded         = parent.AddDefaultAttribute(AttributeFactory.CreateStateNotNeeded(parent));
                SupportsPictureInPicture = parent.AddDefaultAttribute(AttributeFactory.CreateSupportsPictureInPicture(parent));
                TaskAffinity           = parent.AddDefaultAttribute(AttributeFactory.CreateTaskAffinity(parent));
                Theme                  = parent.AddDefaultAttribute(AttributeFactory.CreateTheme(parent));
                UiOptions              = parent.AddDefaultAttribute(AttributeFactory.CreateUiOptions(parent));
                WindowSoftInputMode    = parent.AddDefaultAttribute(AttributeFactory.CreateWindowSoftInputMode(parent));
            }

            /// <summary>
            /// Used when copying. Each attribute is a new instance built from the matching
            /// attribute of the source container but parented to the new element, so the copy holds
            /// different attribute objects from the source. Each constructor call must use the same
            /// concrete type as the property, for example AttributeEnumString&lt;LaunchMode&gt; for
            /// LaunchMode.
            /// </summary>
            internal AttributesContainer(BaseElement parent, AttributesContainer container): base(parent, container)
            {
                AllowEmbedded          = parent.AddDefaultAttribute(new AttributeBoolean         (parent, container.AllowEmbedded));
                AllowTaskReparenting   = parent.AddDefaultAttribute(new AttributeBoolean         (parent, container.AllowTaskReparenting));
                AlwaysRetainTaskState  = parent.AddDefaultAttribute(new AttributeBoolean         (parent, container.AlwaysRetainTaskState));
                AutoRemoveFromRecents  = parent.AddDefaultAttribute(new AttributeBoolean         (parent, container.AutoRemoveFromRecents));
                Banner                 = parent.AddDefaultAttribute(new AttributeString          (parent, container.Banner));
                ClearTaskOnLaunch      = parent.AddDefaultAttribute(new AttributeBoolean         (parent, container.ClearTaskOnLaunch));
                ColorMode              = parent.AddDefaultAttribute(new AttributeEnumString<ColorMode>(parent, container.ColorMode));
                ConfigChanges          = parent.AddDefaultAttribute(new AttributeEnumArray<ConfigChanges>(parent, container.ConfigChanges));
                DirectBootAware        = parent.AddDefaultAttribute(new AttributeBoolean         (parent, container.DirectBootAware));
                DocumentLaunchMode     = parent.AddDefaultAttribute(new AttributeEnumString<DocumentLaunchMode>(parent, container.DocumentLaunchMode));
                Enabled                = parent.AddDefaultAttribute(new AttributeBoolean         (parent, container.Enabled));
                ExcludeFromRecents     = parent.AddDefaultAttribute(new AttributeBoolean         (parent, container.ExcludeFromRecents));
                Exported               = parent.AddDefaultAttribute(new AttributeBoolean         (parent, container.Exported));
                FinishOnTaskLaunch     = parent.AddDefaultAttribute(new AttributeBoolean         (parent, container.FinishOnTaskLaunch));
                HardwareAccelerated    = parent.AddDefaultAttribute(new AttributeBoolean         (parent, container.HardwareAccelerated));
                Icon                   = parent.AddDefaultAttribute(new AttributeString          (parent, container.Icon));
                Immersive              = parent.AddDefaultAttribute(new AttributeBoolean         (parent, container.Immersive));
                Label                  = parent.AddDefaultAttribute(new AttributeString          (parent, container.Label));
                LaunchMode             = parent.AddDefaultAttribute(new AttributeEnumString<LaunchMode>(parent, container.LaunchMode));
                LockTaskMode           = parent.AddDefaultAttribute(new AttributeEnumString<LockTaskMode>(parent, container.LockTaskMode));
                MaxRecents             = parent.AddDefaultAttribute(new AttributeInteger         (parent, container.MaxRecents));
                MaxAspectRatio         = parent.AddDefaultAttribute(new AttributeFloat           (parent, container.MaxAspectRatio));
                Multiprocess           = parent.AddDefaultAttribute(new AttributeBoolean         (parent, container.Multiprocess));
                Name                   = parent.AddDefaultAttribute(new AttributeString          (parent, container.Name));
                NoHistory              = parent.AddDefaultAttribute(new AttributeBoolean         (parent, container.NoHistory));
                ParentActivityName     = parent.AddDefaultAttribute(new AttributeString          (parent, container.ParentActivityName));
                PersistableMode        = parent.AddDefaultAttribute(new AttributeEnumString<PersistableMode>(parent, container.PersistableMode));
                Permission             = parent.AddDefaultAttribute(new AttributeString          (parent, container.Permission));
                Process                = parent.AddDefaultAttribute(new AttributeString          (parent, container.Process));
                RelinquishTaskIdentity = parent.AddDefaultAttribute(new AttributeBoolean         (parent, container.RelinquishTaskIdentity));
                ResizeableActivity     = parent.AddDefaultAttribute(new AttributeBoolean         (parent, container.ResizeableActivity));
                ScreenOrientation      = parent.AddDefaultAttribute(new AttributeEnumString<ScreenOrientation>(parent, container.ScreenOrientation));
                ShowForAllUsers        = parent.AddDefaultAttribute(new AttributeBoolean         (parent, container.ShowForAllUsers));
                StateNotNeeded         = parent.AddDefaultAttribute(new AttributeBoolean         (parent, container.StateNotNeeded));
                SupportsPictureInPicture = parent.AddDefaultAttribute(new AttributeBoolean         (parent, container.SupportsPictureInPicture));
                TaskAffinity           = parent.AddDefaultAttribute(new AttributeString          (parent, container.TaskAffinity));
                Theme                  = parent.AddDefaultAttribute(new AttributeString          (parent, container.Theme));
                UiOptions              = parent.AddDefaultAttribute(new AttributeEnumString<UIOptions>(parent, container.UiOptions));
                WindowSoftInputMode    = parent.AddDefaultAttribute(new AttributeEnumString<WindowSoftInputMode>(parent, container.WindowSoftInputMode));
            }
        }

        /// <summary>
        /// Get-only: assigned once in each constructor, after the lists and the layout have been
        /// set up.
        /// </summary>
        public  AttributesContainer        Attributes       { get; }
        /// <summary>
        /// The setter is internal, so code outside this assembly can fill the list through its
        /// methods, such as AddElement, but cannot replace the list itself.
        /// </summary>
        public  ElementsList<IntentFilter> IntentFilterList { get; internal set; }
        public  ElementsList<MetaData>     MetaDataList     { get; internal set; }

        /// <summary>
        /// Backing field for Layout. It is written only through SetDefaultElement, never assigned
        /// directly.
        /// </summary>
        Layout m_Layout;
        public Layout Layout
        {
            get => m_Layout;
            // The field is passed by ref so SetDefaultElement can store the value into m_Layout
            // itself, along with whatever element handling it performs. Writing m_Layout directly
            // would skip that helper.
            internal set => this.SetDefaultElement(ref m_Layout, value);
        }

        /// <summary>
        /// Creates an element with the tag name "activity". Its lists are registered through
        /// AddElementsList before the Layout and the Attributes are created, and the copy
        /// constructor repeats this order.
        /// </summary>
        public Activity(): base("activity")
        {
            IntentFilterList = this.AddElementsList(new ElementsList<IntentFilter>(this));
            MetaDataList     = this.AddElementsList(new ElementsList<MetaData>(this));
            // Goes through the Layout setter and so through SetDefaultElement. A fresh Activity
            // therefore starts with a default-constructed Layout instead of null.
            Layout           = new Layout();
            Attributes       = new AttributesContainer(this);
        }

        /// <summary>
        /// Copying constructor. base(activity) handles the BaseElement part. Both lists are then
        /// rebuilt through CloneElementsList, the layout through ManifestUtils.CloneElement and the
        /// attributes through the copying AttributesContainer constructor, with this new element
        /// passed as parent.
        /// </summary>
        public Activity(Activity activity): base(activity)
        {
            IntentFilterList = this.CloneElementsList(activity.IntentFilterList);
            MetaDataList     = this.CloneElementsList(activity.MetaDataList);
            // The cloned layout is also assigned through the setter, so it goes through
            // SetDefaultElement just as the default one does.
            Layout           = ManifestUtils.CloneElement(activity.Layout);
            Attributes       = new AttributesContainer(this, activity.Attributes);
        }

        /// <summary>
        /// Overrides BaseElement.Clone by delegating to the copy constructor, so a clone gets the
        /// same per-part copying as new Activity(existing).
        /// </summary>
        internal override BaseElement Clone()
        {
            return new Activity(this);
        }

        /// <summary>
        /// Builds a MetaData entry with its Name and Value attributes set and appends it to
        /// MetaDataList. Nothing checks for an existing entry with the same name, so calling this
        /// twice with name "x" leaves two entries named "x".
        /// </summary>
        public void AddMetaDataValue(string name, string value)
        {
            var metaData = new MetaData();
            metaData.Attributes.Name.Set(name);
            metaData.Attributes.Value.Set(value);
            MetaDataList.AddElement(metaData);
        }

        /// <summary>
        /// Works like AddMetaDataValue, but sets the Resource attribute instead of Value. It also
        /// appends unconditionally, without checking for duplicate names.
        /// </summary>
        public void AddMetaDataResource(string name, string resource)
        {
            var metaData = new MetaData();
            metaData.Attributes.Name.Set(name);
            metaData.Attributes.Resource.Set(resource);
            MetaDataList.AddElement(metaData);
        }

        /// <summary>
        /// Returns the first intent filter, in list order, that has at least one category whose
        /// Name matches the launcher category string. Only categories are inspected; the filter's
        /// actions play no part. With filters [A: DEFAULT, B: LAUNCHER, C: LAUNCHER] it returns B.
        /// With an empty list, or with no match, FirstOrDefault yields null, so callers must handle
        /// a null result.
        /// </summary>
        public IntentFilter GetLauncherIntentFilter()
        {
            // The comparison is made by calling the Name attribute's Equals with the literal
            // category string, one category at a time, and Any stops at the first match.
            return IntentFilterList.FirstOrDefault(i =>
                i.CategoryList.Any(category => category.Attributes.Name.Equals("android.intent.category.LAUNCHER")));
        }
    }
}
