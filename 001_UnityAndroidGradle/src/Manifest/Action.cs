/*
 * Maps each supported manifest setting to a typed attribute object bound to an element, and
 * defines the "action" element, whose only attribute is a string name. Each factory method pairs
 * one fixed XML attribute name with a value class, such as boolean, integer, float, string, string
 * array, unit, single enum or enum array, so a caller picks the name and the typing in one call.
 * Action builds its attribute container in its constructor, and the container registers the name
 * attribute on the element through AddDefaultAttribute. Cloning goes through the copy constructor,
 * which builds a new container from the source's container so the new attribute is bound to the
 * new element.
 */
#pragma warning disable BG0002
namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Every method has the same shape: it takes the element that will own the attribute and
    /// returns a new attribute object carrying a fixed XML name. Creation and registration are
    /// separate steps, because these methods only construct the attribute. Action, for example,
    /// still passes the result to the element's AddDefaultAttribute. The class chosen for each name
    /// fixes the value type callers work with: CreateMinSdkVersion yields an AttributeInteger,
    /// while CreateLabel yields an AttributeString. Changing the class here changes the public type
    /// of every property built from it.
    /// </summary>
    internal static class AttributeFactory
    {
        /// <summary>
        /// The name string includes its namespace prefix, so "android:allowBackup" is stored whole
        /// rather than as a separate prefix and local name. Names written without a prefix further
        /// down are therefore plain, unprefixed attributes.
        /// </summary>
        internal static AttributeBoolean CreateAllowBackup(BaseElement element) => new AttributeBoolean(element, "android:allowBackup");
        internal static AttributeBoolean CreateAllowClearUserData(BaseElement element) => new AttributeBoolean(element, "android:allowClearUserData");
        internal static AttributeBoolean CreateAllowEmbedded(BaseElement element) => new AttributeBoolean(element, "android:allowEmbedded");
        internal static AttributeBoolean CreateAllowNativeHeapPointerTagging(BaseElement element) => new AttributeBoolean(element, "android:allowNativeHeapPointerTagging");
        internal static AttributeBoolean CreateAllowTaskReparenting(BaseElement element) => new AttributeBoolean(element, "android:allowTaskReparenting");
        internal static AttributeBoolean CreateAnyDensity(BaseElement element) => new AttributeBoolean(element, "android:anyDensity");
        internal static AttributeBoolean CreateAlwaysRetainTaskState(BaseElement element) => new AttributeBoolean(element, "android:alwaysRetainTaskState");
        /// <summary>
        /// Authorities is one of the few settings that use AttributeStringArray, so it is modelled
        /// as a list of strings instead of one string. The tools entries at the end use the same
        /// class.
        /// </summary>
        internal static AttributeStringArray CreateAuthorities(BaseElement element) => new AttributeStringArray(element, "android:authorities");
        internal static AttributeBoolean CreateAutoRemoveFromRecents(BaseElement element) => new AttributeBoolean(element, "android:autoRemoveFromRecents");
        internal static AttributeString CreateBackupAgent(BaseElement element) => new AttributeString(element, "android:backupAgent");
        internal static AttributeBoolean CreateBackupInForeground(BaseElement element) => new AttributeBoolean(element, "android:backupInForeground");
        internal static AttributeString CreateBanner(BaseElement element) => new AttributeString(element, "android:banner");
        internal static AttributeBoolean CreateClearTaskOnLaunch(BaseElement element) => new AttributeBoolean(element, "android:clearTaskOnLaunch");
        /// <summary>
        /// AttributeEnumString is typed by a dedicated enum for each setting, here ColorMode. That
        /// limits callers to that enum's members rather than free text.
        /// </summary>
        internal static AttributeEnumString<ColorMode> CreateColorMode(BaseElement element) => new AttributeEnumString<ColorMode>(element, "android:colorMode");
        internal static AttributeInteger CreateCompatibleWidthLimitDp(BaseElement element) => new AttributeInteger(element, "android:compatibleWidthLimitDp");
        /// <summary>
        /// The enum array class is used only for configChanges, foregroundServiceType and gravity,
        /// where one attribute can carry several enum values together. Every other enum-backed
        /// setting in this class uses the single AttributeEnumString form.
        /// </summary>
        internal static AttributeEnumArray<ConfigChanges> CreateConfigChanges(BaseElement element) => new AttributeEnumArray<ConfigChanges>(element, "android:configChanges");
        internal static AttributeString CreateDataExtractionRules(BaseElement element) => new AttributeString(element, "android:dataExtractionRules");
        internal static AttributeBoolean CreateDebuggable(BaseElement element) => new AttributeBoolean(element, "android:debuggable");
        /// <summary>
        /// The four size settings (defaultHeight, defaultWidth, minHeight and minWidth) use
        /// AttributeUnit rather than AttributeInteger. The minimum SDK and width-limit settings, by
        /// contrast, are plain integers.
        /// </summary>
        internal static AttributeUnit CreateDefaultHeight(BaseElement element) => new AttributeUnit(element, "android:defaultHeight");
        internal static AttributeUnit CreateDefaultWidth(BaseElement element) => new AttributeUnit(element, "android:defaultWidth");
        internal static AttributeString CreateDescription(BaseElement element) => new AttributeString(element, "android:description");
        internal static AttributeBoolean CreateDirectBootAware(BaseElement element) => new AttributeBoolean(element, "android:directBootAware");
        internal static AttributeEnumString<DocumentLaunchMode> CreateDocumentLaunchMode(BaseElement element) => new AttributeEnumString<DocumentLaunchMode>(element, "android:documentLaunchMode");
        internal static AttributeBoolean CreateEnabled(BaseElement element) => new AttributeBoolean(element, "android:enabled");
        /// <summary>
        /// "encoding" has no prefix. Together with "version" and "standalone" further down, it
        /// matches the attribute names of the standard XML declaration rather than the android
        /// namespace.
        /// </summary>
        internal static AttributeString CreateEncoding(BaseElement element) => new AttributeString(element, "encoding");
        internal static AttributeBoolean CreateExcludeFromRecents(BaseElement element) => new AttributeBoolean(element, "android:excludeFromRecents");
        /// <summary>
        /// Exported is a plain boolean attribute like the others, so this factory sets no default
        /// value for it.
        /// </summary>
        internal static AttributeBoolean CreateExported(BaseElement element) => new AttributeBoolean(element, "android:exported");
        internal static AttributeBoolean CreateExtractNativeLibs(BaseElement element) => new AttributeBoolean(element, "android:extractNativeLibs");
        internal static AttributeBoolean CreateFinishOnTaskLaunch(BaseElement element) => new AttributeBoolean(element, "android:finishOnTaskLaunch");
        internal static AttributeEnumArray<ForegroundServiceType> CreateForegroundServiceType(BaseElement element) => new AttributeEnumArray<ForegroundServiceType>(element, "android:foregroundServiceType");
        internal static AttributeString CreateFullBackupContent(BaseElement element) => new AttributeString(element, "android:fullBackupContent");
        internal static AttributeBoolean CreateFullBackupOnly(BaseElement element) => new AttributeBoolean(element, "android:fullBackupOnly");
        internal static AttributeBoolean CreateFunctionalTest(BaseElement element) => new AttributeBoolean(element, "android:functionalTest");
        internal static AttributeString CreateGlEsVersion(BaseElement element) => new AttributeString(element, "android:glEsVersion");
        internal static AttributeBoolean CreateGrantUriPermissions(BaseElement element) => new AttributeBoolean(element, "android:grantUriPermissions");
        internal static AttributeEnumArray<Gravity> CreateGravity(BaseElement element) => new AttributeEnumArray<Gravity>(element, "android:gravity");
        internal static AttributeEnumString<GwpAsanMode> CreateGwpAsanMode(BaseElement element) => new AttributeEnumString<GwpAsanMode>(element, "android:gwpAsanMode");
        internal static AttributeBoolean CreateHandleProfiling(BaseElement element) => new AttributeBoolean(element, "android:handleProfiling");
        internal static AttributeBoolean CreateHardwareAccelerated(BaseElement element) => new AttributeBoolean(element, "android:hardwareAccelerated");
        internal static AttributeBoolean CreateHasCode(BaseElement element) => new AttributeBoolean(element, "android:hasCode");
        internal static AttributeBoolean CreateHasFragileUserData(BaseElement element) => new AttributeBoolean(element, "android:hasFragileUserData");
        internal static AttributeString CreateHost(BaseElement element) => new AttributeString(element, "android:host");
        internal static AttributeString CreateIcon(BaseElement element) => new AttributeString(element, "android:icon");
        internal static AttributeBoolean CreateImmersive(BaseElement element) => new AttributeBoolean(element, "android:immersive");
        /// <summary>
        /// InitOrder and priority are integers, while port, although numeric-looking, is created as
        /// an AttributeString.
        /// </summary>
        internal static AttributeInteger CreateInitOrder(BaseElement element) => new AttributeInteger(element, "android:initOrder");
        internal static AttributeEnumString<InstallLocation> CreateInstallLocation(BaseElement element) => new AttributeEnumString<InstallLocation>(element, "android:installLocation");
        internal static AttributeBoolean CreateIsGame(BaseElement element) => new AttributeBoolean(element, "android:isGame");
        internal static AttributeBoolean CreateIsolatedProcess(BaseElement element) => new AttributeBoolean(element, "android:isolatedProcess");
        internal static AttributeBoolean CreateKillAfterRestore(BaseElement element) => new AttributeBoolean(element, "android:killAfterRestore");
        internal static AttributeString CreateLabel(BaseElement element) => new AttributeString(element, "android:label");
        internal static AttributeBoolean CreateLargeHeap(BaseElement element) => new AttributeBoolean(element, "android:largeHeap");
        internal static AttributeBoolean CreateLargeScreens(BaseElement element) => new AttributeBoolean(element, "android:largeScreens");
        internal static AttributeInteger CreateLargestWidthLimitDp(BaseElement element) => new AttributeInteger(element, "android:largestWidthLimitDp");
        internal static AttributeEnumString<LaunchMode> CreateLaunchMode(BaseElement element) => new AttributeEnumString<LaunchMode>(element, "android:launchMode");
        internal static AttributeEnumString<LockTaskMode> CreateLockTaskMode(BaseElement element) => new AttributeEnumString<LockTaskMode>(element, "android:lockTaskMode");
        internal static AttributeString CreateLogo(BaseElement element) => new AttributeString(element, "android:logo");
        internal static AttributeString CreateManageSpaceActivity(BaseElement element) => new AttributeString(element, "android:manageSpaceActivity");
        /// <summary>
        /// MaxAspectRatio is the only setting built as an AttributeFloat. Moving another setting to
        /// fractional values would need a change of class here, not just of the value.
        /// </summary>
        internal static AttributeFloat CreateMaxAspectRatio(BaseElement element) => new AttributeFloat(element, "android:maxAspectRatio");
        internal static AttributeInteger CreateMaxRecents(BaseElement element) => new AttributeInteger(element, "android:maxRecents");
        internal static AttributeInteger CreateMaxSdkVersion(BaseElement element) => new AttributeInteger(element, "android:maxSdkVersion");
        internal static AttributeString CreateMimeType(BaseElement element) => new AttributeString(element, "android:mimeType");
        internal static AttributeUnit CreateMinHeight(BaseElement element) => new AttributeUnit(element, "android:minHeight");
        internal static AttributeUnit CreateMinWidth(BaseElement element) => new AttributeUnit(element, "android:minWidth");
        internal static AttributeInteger CreateMinSdkVersion(BaseElement element) => new AttributeInteger(element, "android:minSdkVersion");
        internal static AttributeBoolean CreateMultiprocess(BaseElement element) => new AttributeBoolean(element, "android:multiprocess");
        /// <summary>
        /// CreateName is the factory that Action's container calls when an element is newly built.
        /// Its result is then registered on that element as a default attribute.
        /// </summary>
        internal static AttributeString CreateName(BaseElement element) => new AttributeString(element, "android:name");
        internal static AttributeString CreateNetworkSecurityConfig(BaseElement element) => new AttributeString(element, "android:networkSecurityConfig");
        internal static AttributeBoolean CreateNoHistory(BaseElement element) => new AttributeBoolean(element, "android:noHistory");
        internal static AttributeBoolean CreateNormalScreens(BaseElement element) => new AttributeBoolean(element, "android:normalScreens");
        /// <summary>
        /// "package" is written without a prefix, unlike the android-namespaced names around it, so
        /// the attribute is stored under that bare name.
        /// </summary>
        internal static AttributeString CreatePackage(BaseElement element) => new AttributeString(element, "package");
        internal static AttributeString CreateParentActivityName(BaseElement element) => new AttributeString(element, "android:parentActivityName");
        internal static AttributeString CreatePath(BaseElement element) => new AttributeString(element, "android:path");
        internal static AttributeString CreatePathPattern(BaseElement element) => new AttributeString(element, "android:pathPattern");
        internal static AttributeString CreatePathPrefix(BaseElement element) => new AttributeString(element, "android:pathPrefix");
        internal static AttributeString CreatePermission(BaseElement element) => new AttributeString(element, "android:permission");
        internal static AttributeString CreatePermissionGroup(BaseElement element) => new AttributeString(element, "android:permissionGroup");
        internal static AttributeEnumString<PersistableMode> CreatePersistableMode(BaseElement element) => new AttributeEnumString<PersistableMode>(element, "android:persistableMode");
        internal static AttributeBoolean CreatePersistent(BaseElement element) => new AttributeBoolean(element, "android:persistent");
        /// <summary>
        /// Port is kept as a string attribute, so any value the caller supplies is held as text
        /// rather than checked as a number.
        /// </summary>
        internal static AttributeString CreatePort(BaseElement element) => new AttributeString(element, "android:port");
        internal static AttributeInteger CreatePriority(BaseElement element) => new AttributeInteger(element, "android:priority");
        internal static AttributeString CreateProcess(BaseElement element) => new AttributeString(element, "android:process");
        internal static AttributeEnumString<ProtectionLevel> CreateProtectionLevel(BaseElement element) => new AttributeEnumString<ProtectionLevel>(element, "android:protectionLevel");
        internal static AttributeString CreateReadPermission(BaseElement element) => new AttributeString(element, "android:readPermission");
        internal static AttributeBoolean CreateRelinquishTaskIdentity(BaseElement element) => new AttributeBoolean(element, "android:relinquishTaskIdentity");
        internal static AttributeBoolean CreateReqFiveWayNav(BaseElement element) => new AttributeBoolean(element, "android:reqFiveWayNav");
        internal static AttributeBoolean CreateReqHardKeyboard(BaseElement element) => new AttributeBoolean(element, "android:reqHardKeyboard");
        internal static AttributeBoolean CreateRequired(BaseElement element) => new AttributeBoolean(element, "android:required");
        internal static AttributeEnumString<ReqKeyboardType> CreateReqKeyboardType(BaseElement element) => new AttributeEnumString<ReqKeyboardType>(element, "android:reqKeyboardType");
        internal static AttributeEnumString<ReqNavigation> CreateReqNavigation(BaseElement element) => new AttributeEnumString<ReqNavigation>(element, "android:reqNavigation");
        internal static AttributeBoolean CreateRequestLegacyExternalStorage(BaseElement element) => new AttributeBoolean(element, "android:requestLegacyExternalStorage");
        internal static AttributeString CreateRequiredAccountType(BaseElement element) => new AttributeString(element, "android:requiredAccountType");
        internal static AttributeInteger CreateRequiresSmallestWidthDp(BaseElement element) => new AttributeInteger(element, "android:requiresSmallestWidthDp");
        internal static AttributeEnumString<ReqTouchScreen> CreateReqTouchScreen(BaseElement element) => new AttributeEnumString<ReqTouchScreen>(element, "android:reqTouchScreen");
        internal static AttributeBoolean CreateResizeable(BaseElement element) => new AttributeBoolean(element, "android:resizeable");
        internal static AttributeBoolean CreateResizeableActivity(BaseElement element) => new AttributeBoolean(element, "android:resizeableActivity");
        internal static AttributeBoolean CreateRestoreAnyVersion(BaseElement element) => new AttributeBoolean(element, "android:restoreAnyVersion");
        internal static AttributeString CreateRestrictedAccountType(BaseElement element) => new AttributeString(element, "android:restrictedAccountType");
        internal static AttributeString CreateResource(BaseElement element) => new AttributeString(element, "android:resource");
        internal static AttributeString CreateRoundIcon(BaseElement element) => new AttributeString(element, "android:roundIcon");
        internal static AttributeString CreateScheme(BaseElement element) => new AttributeString(element, "android:scheme");
        internal static AttributeEnumString<ScreenDensity> CreateScreenDensity(BaseElement element) => new AttributeEnumString<ScreenDensity>(element, "android:screenDensity");
        internal static AttributeEnumString<ScreenOrientation> CreateScreenOrientation(BaseElement element) => new AttributeEnumString<ScreenOrientation>(element, "android:screenOrientation");
        internal static AttributeEnumString<ScreenSize> CreateScreenSize(BaseElement element) => new AttributeEnumString<ScreenSize>(element, "android:screenSize");
        internal static AttributeString CreateSharedUserId(BaseElement element) => new AttributeString(element, "android:sharedUserId");
        internal static AttributeString CreateSharedUserLabel(BaseElement element) => new AttributeString(element, "android:sharedUserLabel");
        internal static AttributeBoolean CreateShell(BaseElement element) => new AttributeBoolean(element, "android:shell");
        internal static AttributeBoolean CreateShowForAllUsers(BaseElement element) => new AttributeBoolean(element, "android:showForAllUsers");
        internal static AttributeBoolean CreateSmallScreens(BaseElement element) => new AttributeBoolean(element, "android:smallScreens");
        /// <summary>
        /// Standalone combines a bare, unprefixed name with a dedicated enum, so only the values in
        /// that enum can be assigned.
        /// </summary>
        internal static AttributeEnumString<Standalone> CreateStandalone(BaseElement element) => new AttributeEnumString<Standalone>(element, "standalone");
        internal static AttributeBoolean CreateStateNotNeeded(BaseElement element) => new AttributeBoolean(element, "android:stateNotNeeded");
        internal static AttributeBoolean CreateSupportsPictureInPicture(BaseElement element) => new AttributeBoolean(element, "android:supportsPictureInPicture");
        internal static AttributeBoolean CreateSupportsRtl(BaseElement element) => new AttributeBoolean(element, "android:supportsRtl");
        internal static AttributeBoolean CreateSyncable(BaseElement element) => new AttributeBoolean(element, "android:syncable");
        internal static AttributeString CreateTargetActivity(BaseElement element) => new AttributeString(element, "android:targetActivity");
        internal static AttributeString CreateTargetPackage(BaseElement element) => new AttributeString(element, "android:targetPackage");
        /// <summary>
        /// TargetProcesses is a single AttributeString even though the name is plural. It does not
        /// use the string array class that authorities and the tools entries use.
        /// </summary>
        internal static AttributeString CreateTargetProcesses(BaseElement element) => new AttributeString(element, "android:targetProcesses");
        internal static AttributeEnumString<TargetSandboxVersion> CreateTargetSandboxVersion(BaseElement element) => new AttributeEnumString<TargetSandboxVersion>(element, "android:targetSandboxVersion");
        internal static AttributeInteger CreateTargetSdkVersion(BaseElement element) => new AttributeInteger(element, "android:targetSdkVersion");
        internal static AttributeString CreateTaskAffinity(BaseElement element) => new AttributeString(element, "android:taskAffinity");
        internal static AttributeBoolean CreateTestOnly(BaseElement element) => new AttributeBoolean(element, "android:testOnly");
        internal static AttributeString CreateTheme(BaseElement element) => new AttributeString(element, "android:theme");
        internal static AttributeEnumString<UIOptions> CreateUiOptions(BaseElement element) => new AttributeEnumString<UIOptions>(element, "android:uiOptions");
        internal static AttributeBoolean CreateUsesCleartextTraffic(BaseElement element) => new AttributeBoolean(element, "android:usesCleartextTraffic");
        internal static AttributeString CreateValue(BaseElement element) => new AttributeString(element, "android:value");
        /// <summary>
        /// "version" is unprefixed, which keeps it apart from the android-prefixed versionCode and
        /// versionName that follow.
        /// </summary>
        internal static AttributeString CreateVersion(BaseElement element) => new AttributeString(element, "version");
        internal static AttributeInteger CreateVersionCode(BaseElement element) => new AttributeInteger(element, "android:versionCode");
        internal static AttributeString CreateVersionName(BaseElement element) => new AttributeString(element, "android:versionName");
        internal static AttributeBoolean CreateVmSafeMode(BaseElement element) => new AttributeBoolean(element, "android:vmSafeMode");
        internal static AttributeString CreateWritePermission(BaseElement element) => new AttributeString(element, "android:writePermission");
        /// <summary>
        /// WindowSoftInputMode uses the single-value enum form, not the enum array form that
        /// configChanges uses.
        /// </summary>
        internal static AttributeEnumString<WindowSoftInputMode> CreateWindowSoftInputMode(BaseElement element) => new AttributeEnumString<WindowSoftInputMode>(element, "android:windowSoftInputMode");
        internal static AttributeBoolean CreateXlargeScreens(BaseElement element) => new AttributeBoolean(element, "android:xlargeScreens");

        /// <summary>
        /// The tools entries use the "tools:" prefix, which is kept inside the name string the same
        /// way as "android:". The manifest merger reads this namespace. tools:node is the only one
        /// typed by an enum; remove, replace, selector and strict all hold string arrays.
        /// </summary>
        internal static AttributeEnumString<ToolsNode> CreateToolsNode(BaseElement element) => new AttributeEnumString<ToolsNode>(element, "tools:node");
        internal static AttributeStringArray CreateToolsRemove(BaseElement element) => new AttributeStringArray(element, "tools:remove");
        internal static AttributeStringArray CreateToolsReplace(BaseElement element) => new AttributeStringArray(element, "tools:replace");
        internal static AttributeStringArray CreateToolsSelector(BaseElement element) => new AttributeStringArray(element, "tools:selector");
        internal static AttributeStringArray CreateToolsStrict(BaseElement element) => new AttributeStringArray(element, "tools:strict");
    }

    /// <summary>
    /// Models the "action" element. Its only attribute is the name, held in the nested container,
    /// and copies are made through the copy constructor.
    /// </summary>
    public sealed class Action : BaseElement
    {
        /// <summary>
        /// Has two constructors, one for a newly built element and one for a copy. Both must assign
        /// Name, because the property has no setter and would otherwise stay null.
        /// </summary>
        public sealed class AttributesContainer : BaseAttributesContainer
        {
            /// <summary>
            /// Get-only, so it can be assigned only inside the constructors below. Each path sets
            /// it to the attribute object returned from AddDefaultAttribute.
            /// </summary>
            public AttributeString Name { get; }

            /// <summary>
            /// Used when an Action is created from scratch. It receives the owning element so the
            /// new attribute can be bound to it and registered on it.
            /// </summary>
            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                // Creates the "android:name" attribute through the factory and registers it on the
                // parent. The property holds whatever object AddDefaultAttribute returns.
                Name = parent.AddDefaultAttribute(AttributeFactory.CreateName(parent));
            }

            /// <summary>
            /// Used during cloning. It receives both the new owning element and the source
            /// element's container, and it passes both on to the base container's constructor.
            /// </summary>
            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                // Builds a fresh AttributeString on the new parent from the source container's
                // Name, instead of reusing the source object. The copied attribute then belongs to
                // the clone and is registered on the clone, not on the original element.
                Name = parent.AddDefaultAttribute(new AttributeString(parent, container.Name));
            }
        }

        /// <summary>
        /// Get-only and set in both element constructors, so every Action has a container from the
        /// moment construction finishes.
        /// </summary>
        public AttributesContainer Attributes { get; }

        /// <summary>
        /// Passes "action" as the element's tag name to the base class. The container is created
        /// after the base constructor has run, because C# always runs the base constructor before
        /// the constructor body.
        /// </summary>
        public Action() : base("action")
        {
            // The container gets this element so it can bind and register the name attribute on
            // it.
            Attributes = new AttributesContainer(this);
        }

        /// <summary>
        /// Copies an existing Action. The base constructor gets the source first, and then the
        /// attribute container is rebuilt from the source's container.
        /// </summary>
        public Action(Action action) : base(action)
        {
            // Passes this new element together with the source's container, so the copied name
            // attribute is tied to the copy and not to the source.
            Attributes = new AttributesContainer(this, action.Attributes);
        }

        /// <summary>
        /// Satisfies the base class's cloning contract by delegating to the copy constructor. The
        /// result is returned typed as BaseElement, so callers that need the Action members must
        /// cast it back.
        /// </summary>
        internal override BaseElement Clone()
        {
            return new Action(this);
        }
    }
}
