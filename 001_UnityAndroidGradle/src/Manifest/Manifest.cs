/*
 * Models the root manifest element. It owns nine lists of child elements, five single child
 * elements held through SetDefaultElement, and the top-level attributes. A new manifest creates
 * every list empty and every single child fresh, with the attributes last. The copy constructor
 * clones each list and child from the source instead. The class also records element ids reported
 * through ResolveConflict, finds the activities that can act as launchers, and appends
 * uses-feature and uses-permission entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Android.Gradle.Manifest
{
    public sealed class Manifest : BaseElement
    {
        /// <summary>
        /// ToList builds a new list on each read, so callers get a snapshot that later
        /// ResolveConflict calls do not change. HashSet enumeration order is not guaranteed, so
        /// neither is this list's order.
        /// </summary>
        internal IReadOnlyList<string> ResolvedElements => m_ResolvedElements.ToList();
        /// <summary>
        /// Holds the element ids passed to ResolveConflict, and a repeated id is stored once. A
        /// copied Manifest starts with an empty set, because the copy constructor does not carry
        /// these ids over.
        /// </summary>
        readonly HashSet<string> m_ResolvedElements = new HashSet<string>();

        public ElementsList<SupportsGlTexture> SupportsGlTextureList { get; internal set; }
        public ElementsList<UsesPermissionSdk23> UsesPermissionSdk23List { get; internal set; }
        public ElementsList<Instrumentation> InstrumentationList { get; internal set; }
        public ElementsList<PermissionGroup> PermissionGroupList { get; internal set; }
        public ElementsList<PermissionTree> PermissionTreeList { get; internal set; }
        public ElementsList<UsesPermission> UsesPermissionList { get; internal set; }
        public ElementsList<UsesFeature> UsesFeatureList { get; internal set; }
        public ElementsList<Permission> PermissionList { get; internal set; }
        public ElementsList<Queries> QueriesList { get; internal set; }

        Application m_Application;
        UsesConfiguration m_UsesConfiguration;
        SupportsScreens m_SupportsScreens;
        CompatibleScreens m_CompatibleScreens;
        UsesSdk m_UsesSdk;

        public Application Application
        {
            get { return m_Application; }
            internal set
            {
                // SetDefaultElement runs first so that m_Application refers to the assigned
                // element before it is marked. Every application assigned here is set to
                // AlwaysInclude, including the clone made by the copy constructor.
                SetDefaultElement(ref m_Application, value);
                m_Application.AlwaysInclude = true;
            }
        }

        public UsesConfiguration UsesConfiguration
        {
            get { return m_UsesConfiguration; }
            internal set
            {
                SetDefaultElement(ref m_UsesConfiguration, value);
            }
        }

        public SupportsScreens SupportsScreens
        {
            get { return m_SupportsScreens; }
            internal set
            {
                SetDefaultElement(ref m_SupportsScreens, value);
            }
        }

        public CompatibleScreens CompatibleScreens
        {
            get { return m_CompatibleScreens; }
            internal set
            {
                SetDefaultElement(ref m_CompatibleScreens, value);
            }
        }

        public UsesSdk UsesSdk
        {
            get { return m_UsesSdk; }
            internal set
            {
                SetDefaultElement(ref m_UsesSdk, value);
            }
        }

        public Manifest()
            : base("manifest")
        {
            SupportsGlTextureList = AddElementsList<SupportsGlTexture>(new ElementsList<SupportsGlTexture>(this));
            UsesPermissionSdk23List = AddElementsList<UsesPermissionSdk23>(new ElementsList<UsesPermissionSdk23>(this));
            InstrumentationList = AddElementsList<Instrumentation>(new ElementsList<Instrumentation>(this));
            PermissionGroupList = AddElementsList<PermissionGroup>(new ElementsList<PermissionGroup>(this));
            PermissionTreeList = AddElementsList<PermissionTree>(new ElementsList<PermissionTree>(this));
            UsesPermissionList = AddElementsList<UsesPermission>(new ElementsList<UsesPermission>(this));
            UsesFeatureList = AddElementsList<UsesFeature>(new ElementsList<UsesFeature>(this));
            PermissionList = AddElementsList<Permission>(new ElementsList<Permission>(this));
            QueriesList = AddElementsList<Queries>(new ElementsList<Queries>(this));

            // The Application setter marks this fresh element AlwaysInclude as well, so a new
            // manifest's application carries that flag from the start.
            Application = new Application();
            UsesConfiguration = new UsesConfiguration();
            SupportsScreens = new SupportsScreens();
            CompatibleScreens = new CompatibleScreens();
            UsesSdk = new UsesSdk();

            // Attributes is get-only, so it can be assigned only in a constructor; both
            // constructors set it last.
            Attributes = new AttributesContainer(this);
        }

        public AttributesContainer Attributes { get; }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            /// <summary>
            /// Marked obsolete as an error, so any code reading Package fails to compile. The
            /// attribute itself is still created and copied through the private field below.
            /// </summary>
            [Obsolete("Setting the Package attribute in manifests has been deprecated. Set the namespace in Gradle files instead using Unity.Android.Gradle.ModuleBuildGradleFile.Namespace", true)]
            public AttributeString Package { get { return m_Package; } }
            readonly AttributeString m_Package;

            public AttributeString SharedUserId { get; }
            public AttributeString SharedUserLabel { get; }
            public AttributeString VersionName { get; }
            public AttributeInteger VersionCode { get; }
            public AttributeEnumString<InstallLocation> InstallLocation { get; }
            public AttributeEnumString<TargetSandboxVersion> TargetSandboxVersion { get; }


            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                // The package attribute is still created and passed through AddDefaultAttribute
                // like the others, kept only in m_Package.
                m_Package = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreatePackage(parent));
                SharedUserId = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateSharedUserId(parent));
                SharedUserLabel = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateSharedUserLabel(parent));
                VersionName = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateVersionName(parent));
                VersionCode = parent.AddDefaultAttribute<AttributeInteger>(AttributeFactory.CreateVersionCode(parent));
                InstallLocation = parent.AddDefaultAttribute<AttributeEnumString<InstallLocation>>(AttributeFactory.CreateInstallLocation(parent));
                TargetSandboxVersion = parent.AddDefaultAttribute<AttributeEnumString<TargetSandboxVersion>>(AttributeFactory.CreateTargetSandboxVersion(parent));
            }

            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                // Reads the source's field instead of the Package property, since touching the
                // obsolete property here would be a compile error.
                m_Package = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.m_Package));
                SharedUserId = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.SharedUserId));
                SharedUserLabel = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.SharedUserLabel));
                VersionName = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.VersionName));
                VersionCode = parent.AddDefaultAttribute<AttributeInteger>(new AttributeInteger(parent, container.VersionCode));
                InstallLocation = parent.AddDefaultAttribute<AttributeEnumString<InstallLocation>>(new AttributeEnumString<InstallLocation>(parent, container.InstallLocation));
                TargetSandboxVersion = parent.AddDefaultAttribute<AttributeEnumString<TargetSandboxVersion>>(new AttributeEnumString<TargetSandboxVersion>(parent, container.TargetSandboxVersion));
            }
        }

        public Manifest(Manifest manifest) : base(manifest)
        {
            // Each list is cloned from the source instead of created empty, so the copy starts
            // with its own lists of copied children.
            SupportsGlTextureList = CloneElementsList<SupportsGlTexture>(manifest.SupportsGlTextureList);
            UsesPermissionSdk23List = CloneElementsList<UsesPermissionSdk23>(manifest.UsesPermissionSdk23List);
            InstrumentationList = CloneElementsList<Instrumentation>(manifest.InstrumentationList);
            PermissionGroupList = CloneElementsList<PermissionGroup>(manifest.PermissionGroupList);
            PermissionTreeList = CloneElementsList<PermissionTree>(manifest.PermissionTreeList);
            UsesPermissionList = CloneElementsList<UsesPermission>(manifest.UsesPermissionList);
            UsesFeatureList = CloneElementsList<UsesFeature>(manifest.UsesFeatureList);
            PermissionList = CloneElementsList<Permission>(manifest.PermissionList);
            QueriesList = CloneElementsList<Queries>(manifest.QueriesList);

            // Assigning through the setters routes every cloned child through SetDefaultElement.
            // The cloned Application is also marked AlwaysInclude by its setter.
            Application = ManifestUtils.CloneElement<Application>(manifest.Application);
            UsesConfiguration = ManifestUtils.CloneElement<UsesConfiguration>(manifest.UsesConfiguration);
            SupportsScreens = ManifestUtils.CloneElement<SupportsScreens>(manifest.SupportsScreens);
            CompatibleScreens = ManifestUtils.CloneElement<CompatibleScreens>(manifest.CompatibleScreens);
            UsesSdk = ManifestUtils.CloneElement<UsesSdk>(manifest.UsesSdk);

            Attributes = new AttributesContainer(this, manifest.Attributes);
        }

        override internal BaseElement Clone() { return new Manifest(this); }

        internal override void ResolveConflict(string elementId)
        {
            // Records the id only. Adding the same id twice leaves a single entry, and nothing
            // else on the manifest changes here.
            m_ResolvedElements.Add(elementId);
        }

        /// <summary>
        /// Walks the application's activities in list order and keeps those not disabled that have
        /// a launcher intent filter. For example, given a disabled activity with a launcher filter,
        /// an enabled one with a launcher filter and an enabled one without, only the second is
        /// returned. With no matches the result is an empty array, not null.
        /// </summary>
        public Activity[] GetActivitiesWithLauncherIntent()
        {
            List<Activity> activities = new List<Activity>();

            foreach (var a in Application.ActivityList)
            {
                // Skips an activity only when Enabled reads false. Disabled activities are left
                // out even if they declare a launcher filter.
                if (a.Attributes.Enabled.Get() == false)
                    continue;

                // An activity counts as a launcher only when GetLauncherIntentFilter finds a
                // filter, signalled here by a non-null result.
                if (a.GetLauncherIntentFilter() == null)
                    continue;
                activities.Add(a);
            }
            return activities.ToArray();
        }

        /// <summary>
        /// Builds a new uses-feature, sets its name and required flag, appends it and returns it so
        /// the caller can set more attributes. This method does not itself look for an existing
        /// entry with the same name.
        /// </summary>
        public UsesFeature AddUsesFeature(string name, bool required)
        {
            var usesFeature = new UsesFeature();
            usesFeature.Attributes.Name.Set(name);
            usesFeature.Attributes.Required.Set(required);
            UsesFeatureList.AddElement(usesFeature);
            return usesFeature;
        }

        /// <summary>
        /// Builds a uses-permission with only its name set, appends it and returns it so the caller
        /// can set more attributes. This method does not itself check for an existing entry with
        /// the same name.
        /// </summary>
        public UsesPermission AddUsesPermission(string name)
        {
            var permission = new UsesPermission();
            permission.Attributes.Name.Set(name);
            UsesPermissionList.AddElement(permission);
            return permission;
        }
    }
}
