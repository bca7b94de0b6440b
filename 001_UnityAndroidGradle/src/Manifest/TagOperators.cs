/*
 * Implements one operator class per manifest element kind that can hold children. Each operator
 * creates its element, names the child tags it accepts, attaches a parsed child to the matching
 * list or single slot, writes those children back under an XML node, and merges a modification
 * element into a base element. Each operator other than EmptyElement<T> first casts the incoming
 * BaseElement to its own element type through ManifestUtils.CastElement, so each expects elements
 * of its own kind. Repeatable children are kept in lists that grow through AddElement, while
 * one-per-parent children sit in a single property that a later child overwrites. Serialize and
 * Merge visit the same fields in the same order as SetChild tests them, handing the per-field work
 * to Serializer.SerializeElement and Merger.MergeElements.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Unity.Android.Gradle.Manifest;

namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Operator for element kinds that carry no children. T is built with its parameterless
    /// constructor, and adding children, writing children and merging all do nothing.
    /// </summary>
    internal class EmptyElement<T> : IMergeable, IOperator, IParseable, ISerializable where T : BaseElement, new()
    {
        public void Merge(BaseElement baseElement, BaseElement mods, MergeState mergeState) { }

        /// <summary>
        /// The new() constraint on T lets one generic operator build any leaf element without a
        /// separate factory per type.
        /// </summary>
        public BaseElement CreateElement() { return new T(); }

        /// <summary>
        /// Array.Empty returns a shared zero-length array, so no child tag names are offered for
        /// these elements.
        /// </summary>
        public string[] GetSupportedChildrenNames() { return Array.Empty<string>(); }

        /// <summary>
        /// Does nothing, so a child passed here is silently dropped rather than rejected with an
        /// exception as in the other operators.
        /// </summary>
        public void SetChild(BaseElement parent, BaseElement child) { }

        /// <summary>
        /// Writes nothing under xmlParent, because there are no child lists or slots to walk.
        /// </summary>
        public void Serialize(XmlNode xmlParent, Dictionary< string, string> xmlnsDefinitions, BaseElement element) { }
    }

    /// <summary>
    /// Operator for the root Manifest element, whose children split into nine repeatable lists and
    /// five single slots.
    /// </summary>
    internal class ManifestOperator : IParseable, IOperator, ISerializable, IMergeable
    {
        /// <summary>
        /// Tag names accepted under the manifest root. The static array is returned by reference
        /// from GetSupportedChildrenNames, so writing into it would change the answer for every
        /// later call. Each name here has a matching type branch in SetChild, and adding a name
        /// without a branch sends that child to the exception.
        /// </summary>
        static readonly string[] m_SupportedChildren = { "supports-gl-texture", "uses-permission-sdk-23", "instrumentation", "permission-group", "permission-tree", "uses-permission", "uses-feature", "permission", "queries",
            "application", "uses-configuration", "supports-screens", "compatible-screens", "uses-sdk" };

        /// <summary>
        /// Returns a fresh, empty Manifest whose lists and slots SetChild then fills.
        /// </summary>
        public BaseElement CreateElement() { return new Manifest(); }

        public string[] GetSupportedChildrenNames() { return m_SupportedChildren; }

        /// <summary>
        /// Tries each known child type in turn with an as-cast and stops at the first match. For
        /// example, a UsesPermission child fails the five casts above its own, is appended to
        /// UsesPermissionList, and the method returns. A child of any other type falls through to
        /// the exception at the end.
        /// </summary>
        public void SetChild(BaseElement parent, BaseElement child)
        {
            // Gives typed access to the Manifest lists and slots that the branches below write
            // into.
            Manifest element = ManifestUtils.CastElement<Manifest>(parent);
            var SupportsGlTexture = child as SupportsGlTexture;
            if (SupportsGlTexture != null)
            {
                element.SupportsGlTextureList.AddElement(SupportsGlTexture);
                return;
            }
            var UsesPermissionSdk23 = child as UsesPermissionSdk23;
            if (UsesPermissionSdk23 != null)
            {
                element.UsesPermissionSdk23List.AddElement(UsesPermissionSdk23);
                return;
            }
            var Instrumentation = child as Instrumentation;
            if (Instrumentation != null)
            {
                element.InstrumentationList.AddElement(Instrumentation);
                return;
            }
            var PermissionGroup = child as PermissionGroup;
            if (PermissionGroup != null)
            {
                element.PermissionGroupList.AddElement(PermissionGroup);
                return;
            }
            var PermissionTree = child as PermissionTree;
            if (PermissionTree != null)
            {
                element.PermissionTreeList.AddElement(PermissionTree);
                return;
            }
            var UsesPermission = child as UsesPermission;
            if (UsesPermission != null)
            {
                element.UsesPermissionList.AddElement(UsesPermission);
                return;
            }
            var UsesFeature = child as UsesFeature;
            if (UsesFeature != null)
            {
                element.UsesFeatureList.AddElement(UsesFeature);
                return;
            }
            var Permission = child as Permission;
            if (Permission != null)
            {
                element.PermissionList.AddElement(Permission);
                return;
            }
            var Queries = child as Queries;
            if (Queries != null)
            {
                element.QueriesList.AddElement(Queries);
                return;
            }
            var Application = child as Application;
            if (Application != null)
            {
                // Application is a single slot, so a second application child replaces the first
                // instead of being added. Only the last one passed here survives.
                element.Application = Application;
                return;
            }
            var UsesConfiguration = child as UsesConfiguration;
            if (UsesConfiguration != null)
            {
                element.UsesConfiguration = UsesConfiguration;
                return;
            }
            var SupportsScreens = child as SupportsScreens;
            if (SupportsScreens != null)
            {
                element.SupportsScreens = SupportsScreens;
                return;
            }
            var CompatibleScreens = child as CompatibleScreens;
            if (CompatibleScreens != null)
            {
                element.CompatibleScreens = CompatibleScreens;
                return;
            }
            var UsesSdk = child as UsesSdk;
            if (UsesSdk != null)
            {
                element.UsesSdk = UsesSdk;
                return;
            }

            // Reached only when no branch matched. The message carries the runtime type of the
            // rejected child, for example a Screen handed to the root.
            throw new ArgumentNullException(string.Format("Manifest can not host child of type {0}.", child.GetType()));
        }

        /// <summary>
        /// Appends children under xmlParent in a fixed order, all nine lists first and then the
        /// five single slots. Output order therefore follows this call sequence rather than the
        /// source XML: a file with uses-permission before supports-gl-texture comes out with
        /// supports-gl-texture first.
        /// </summary>
        public void Serialize(XmlNode xmlParent, Dictionary< string, string> xmlnsDefinitions, BaseElement container)
        {
            Manifest element = ManifestUtils.CastElement<Manifest>(container);
            // The same xmlnsDefinitions dictionary is passed to every call, so all children are
            // written against one shared set of namespace definitions.
            Serializer.SerializeElement<SupportsGlTexture>(xmlParent, xmlnsDefinitions, element.SupportsGlTextureList);
            Serializer.SerializeElement<UsesPermissionSdk23>(xmlParent, xmlnsDefinitions, element.UsesPermissionSdk23List);
            Serializer.SerializeElement<Instrumentation>(xmlParent, xmlnsDefinitions, element.InstrumentationList);
            Serializer.SerializeElement<PermissionGroup>(xmlParent, xmlnsDefinitions, element.PermissionGroupList);
            Serializer.SerializeElement<PermissionTree>(xmlParent, xmlnsDefinitions, element.PermissionTreeList);
            Serializer.SerializeElement<UsesPermission>(xmlParent, xmlnsDefinitions, element.UsesPermissionList);
            Serializer.SerializeElement<UsesFeature>(xmlParent, xmlnsDefinitions, element.UsesFeatureList);
            Serializer.SerializeElement<Permission>(xmlParent, xmlnsDefinitions, element.PermissionList);
            Serializer.SerializeElement<Queries>(xmlParent, xmlnsDefinitions, element.QueriesList);
            // Single slots are written after all lists, each through the overload that takes one
            // element instead of a list.
            Serializer.SerializeElement(xmlParent, xmlnsDefinitions, element.Application, false);
            Serializer.SerializeElement(xmlParent, xmlnsDefinitions, element.UsesConfiguration, false);
            Serializer.SerializeElement(xmlParent, xmlnsDefinitions, element.SupportsScreens, false);
            Serializer.SerializeElement(xmlParent, xmlnsDefinitions, element.CompatibleScreens, false);
            Serializer.SerializeElement(xmlParent, xmlnsDefinitions, element.UsesSdk, false);
        }

        /// <summary>
        /// Merges field by field into the base manifest. Each base list or slot is replaced by what
        /// MergeElements returns for the base and mods pair, so baseElement is updated in place and
        /// mods is only read. The one mergeState object is passed to every call.
        /// </summary>
        public void Merge(BaseElement baseElement, BaseElement mods, MergeState mergeState)
        {
            var manifest  = ManifestUtils.CastElement<Manifest>(baseElement);
            var manifestMods = ManifestUtils.CastElement<Manifest>(mods);
            manifest.SupportsGlTextureList = Merger.MergeElements<SupportsGlTexture>(manifest.SupportsGlTextureList, manifestMods.SupportsGlTextureList, mergeState);
            manifest.UsesPermissionSdk23List = Merger.MergeElements<UsesPermissionSdk23>(manifest.UsesPermissionSdk23List, manifestMods.UsesPermissionSdk23List, mergeState);
            manifest.InstrumentationList = Merger.MergeElements<Instrumentation>(manifest.InstrumentationList, manifestMods.InstrumentationList, mergeState);
            manifest.PermissionGroupList = Merger.MergeElements<PermissionGroup>(manifest.PermissionGroupList, manifestMods.PermissionGroupList, mergeState);
            manifest.PermissionTreeList = Merger.MergeElements<PermissionTree>(manifest.PermissionTreeList, manifestMods.PermissionTreeList, mergeState);
            manifest.UsesPermissionList = Merger.MergeElements<UsesPermission>(manifest.UsesPermissionList, manifestMods.UsesPermissionList, mergeState);
            manifest.UsesFeatureList = Merger.MergeElements<UsesFeature>(manifest.UsesFeatureList, manifestMods.UsesFeatureList, mergeState);
            manifest.PermissionList = Merger.MergeElements<Permission>(manifest.PermissionList, manifestMods.PermissionList, mergeState);
            manifest.QueriesList = Merger.MergeElements<Queries>(manifest.QueriesList, manifestMods.QueriesList, mergeState);
            // Single slots are merged the same way as lists, with each result stored back into the
            // base slot.
            manifest.Application = Merger.MergeElements<Application>(manifest.Application, manifestMods.Application, mergeState);
            manifest.UsesConfiguration = Merger.MergeElements<UsesConfiguration>(manifest.UsesConfiguration, manifestMods.UsesConfiguration, mergeState);
            manifest.SupportsScreens = Merger.MergeElements<SupportsScreens>(manifest.SupportsScreens, manifestMods.SupportsScreens, mergeState);
            manifest.CompatibleScreens = Merger.MergeElements<CompatibleScreens>(manifest.CompatibleScreens, manifestMods.CompatibleScreens, mergeState);
            manifest.UsesSdk = Merger.MergeElements<UsesSdk>(manifest.UsesSdk, manifestMods.UsesSdk, mergeState);
        }
    }

    /// <summary>
    /// Operator for queries, whose package, intent and provider children are all repeatable lists.
    /// </summary>
    internal class QueriesOperator : IParseable, IOperator, ISerializable, IMergeable
    {
        /// <summary>
        /// Provider is also accepted under application, and both SetChild methods store the same
        /// Provider type.
        /// </summary>
        static readonly string[] m_SupportedChildren = { "package", "intent", "provider" };

        public BaseElement CreateElement() { return new Queries(); }

        public string[] GetSupportedChildrenNames() { return m_SupportedChildren; }

        /// <summary>
        /// All three children go to lists, so repeats accumulate. For example, two package children
        /// leave PackageList with two entries in the order they were passed.
        /// </summary>
        public void SetChild(BaseElement parent, BaseElement child)
        {
            Queries element = ManifestUtils.CastElement<Queries>(parent);
            var Package = child as Package;
            if (Package != null)
            {
                element.PackageList.AddElement(Package);
                return;
            }
            var Intent = child as Intent;
            if (Intent != null)
            {
                element.IntentList.AddElement(Intent);
                return;
            }
            var Provider = child as Provider;
            if (Provider != null)
            {
                element.ProviderList.AddElement(Provider);
                return;
            }

            // Any child that is not a Package, Intent or Provider ends here.
            throw new ArgumentNullException(string.Format("Queries can not host child of type {0}.", child.GetType()));
        }

        /// <summary>
        /// Writes all packages, then all intents, then all providers, whatever order they had when
        /// they were added.
        /// </summary>
        public void Serialize(XmlNode xmlParent, Dictionary< string, string> xmlnsDefinitions, BaseElement container)
        {
            Queries element = ManifestUtils.CastElement<Queries>(container);
            Serializer.SerializeElement<Package>(xmlParent, xmlnsDefinitions, element.PackageList);
            Serializer.SerializeElement<Intent>(xmlParent, xmlnsDefinitions, element.IntentList);
            Serializer.SerializeElement<Provider>(xmlParent, xmlnsDefinitions, element.ProviderList);
        }

        /// <summary>
        /// Replaces each of the three base lists with the merged result, so the base queries
        /// element holds the outcome and mods stays unchanged.
        /// </summary>
        public void Merge(BaseElement baseElement, BaseElement mods, MergeState mergeState)
        {
            var queries  = ManifestUtils.CastElement<Queries>(baseElement);
            var queriesMods = ManifestUtils.CastElement<Queries>(mods);
            queries.PackageList = Merger.MergeElements<Package>(queries.PackageList, queriesMods.PackageList, mergeState);
            queries.IntentList = Merger.MergeElements<Intent>(queries.IntentList, queriesMods.IntentList, mergeState);
            queries.ProviderList = Merger.MergeElements<Provider>(queries.ProviderList, queriesMods.ProviderList, mergeState);
        }
    }

    /// <summary>
    /// Operator for intent-filter, whose category, data and action children are all lists.
    /// </summary>
    internal class IntentFilterOperator : IParseable, IOperator, ISerializable, IMergeable
    {
        static readonly string[] m_SupportedChildren = { "category", "data", "action" };

        public BaseElement CreateElement() { return new IntentFilter(); }

        public string[] GetSupportedChildrenNames() { return m_SupportedChildren; }

        /// <summary>
        /// Here action is a list, unlike in IntentOperator, so several actions can be attached to
        /// one filter.
        /// </summary>
        public void SetChild(BaseElement parent, BaseElement child)
        {
            IntentFilter element = ManifestUtils.CastElement<IntentFilter>(parent);
            var Category = child as Category;
            if (Category != null)
            {
                element.CategoryList.AddElement(Category);
                return;
            }
            var Data = child as Data;
            if (Data != null)
            {
                element.DataList.AddElement(Data);
                return;
            }
            var Action = child as Action;
            if (Action != null)
            {
                element.ActionList.AddElement(Action);
                return;
            }

            throw new ArgumentNullException(string.Format("IntentFilter can not host child of type {0}.", child.GetType()));
        }

        /// <summary>
        /// Output order is categories, then data, then actions, regardless of the order in which
        /// they were added.
        /// </summary>
        public void Serialize(XmlNode xmlParent, Dictionary< string, string> xmlnsDefinitions, BaseElement container)
        {
            IntentFilter element = ManifestUtils.CastElement<IntentFilter>(container);
            Serializer.SerializeElement<Category>(xmlParent, xmlnsDefinitions, element.CategoryList);
            Serializer.SerializeElement<Data>(xmlParent, xmlnsDefinitions, element.DataList);
            Serializer.SerializeElement<Action>(xmlParent, xmlnsDefinitions, element.ActionList);
        }

        /// <summary>
        /// Each of the three base lists is overwritten with the list MergeElements returns for it.
        /// </summary>
        public void Merge(BaseElement baseElement, BaseElement mods, MergeState mergeState)
        {
            var intentFilter  = ManifestUtils.CastElement<IntentFilter>(baseElement);
            var intentFilterMods = ManifestUtils.CastElement<IntentFilter>(mods);
            intentFilter.CategoryList = Merger.MergeElements<Category>(intentFilter.CategoryList, intentFilterMods.CategoryList, mergeState);
            intentFilter.DataList = Merger.MergeElements<Data>(intentFilter.DataList, intentFilterMods.DataList, mergeState);
            intentFilter.ActionList = Merger.MergeElements<Action>(intentFilter.ActionList, intentFilterMods.ActionList, mergeState);
        }
    }

    /// <summary>
    /// Operator for compatible-screens, which holds only repeatable screen children.
    /// </summary>
    internal class CompatibleScreensOperator : IParseable, IOperator, ISerializable, IMergeable
    {
        static readonly string[] m_SupportedChildren = { "screen" };

        public BaseElement CreateElement() { return new CompatibleScreens(); }

        public string[] GetSupportedChildrenNames() { return m_SupportedChildren; }

        /// <summary>
        /// Any child that is not a Screen goes straight to the exception, since there is only one
        /// branch.
        /// </summary>
        public void SetChild(BaseElement parent, BaseElement child)
        {
            CompatibleScreens element = ManifestUtils.CastElement<CompatibleScreens>(parent);
            var Screen = child as Screen;
            if (Screen != null)
            {
                element.ScreenList.AddElement(Screen);
                return;
            }

            throw new ArgumentNullException(string.Format("CompatibleScreens can not host child of type {0}.", child.GetType()));
        }

        public void Serialize(XmlNode xmlParent, Dictionary< string, string> xmlnsDefinitions, BaseElement container)
        {
            CompatibleScreens element = ManifestUtils.CastElement<CompatibleScreens>(container);
            Serializer.SerializeElement<Screen>(xmlParent, xmlnsDefinitions, element.ScreenList);
        }

        public void Merge(BaseElement baseElement, BaseElement mods, MergeState mergeState)
        {
            var compatibleScreens  = ManifestUtils.CastElement<CompatibleScreens>(baseElement);
            var compatibleScreensMods = ManifestUtils.CastElement<CompatibleScreens>(mods);
            // The single field to merge; the merged screen list replaces the base list.
            compatibleScreens.ScreenList = Merger.MergeElements<Screen>(compatibleScreens.ScreenList, compatibleScreensMods.ScreenList, mergeState);
        }
    }

    /// <summary>
    /// Operator for application, which holds eight repeatable lists and one single slot,
    /// Profileable.
    /// </summary>
    internal class ApplicationOperator : IParseable, IOperator, ISerializable, IMergeable
    {
        /// <summary>
        /// Names appear in the same order as the branches in SetChild. The branch for
        /// activity-alias is a separate type from activity.
        /// </summary>
        static readonly string[] m_SupportedChildren = { "uses-native-library", "uses-library", "service", "receiver", "provider", "meta-data", "activity", "activity-alias", "profileable" };

        public BaseElement CreateElement() { return new Application(); }

        public string[] GetSupportedChildrenNames() { return m_SupportedChildren; }

        /// <summary>
        /// Activity and ActivityAlias are tested as separate types and kept in separate lists.
        /// </summary>
        public void SetChild(BaseElement parent, BaseElement child)
        {
            Application element = ManifestUtils.CastElement<Application>(parent);
            var UsesNativeLibrary = child as UsesNativeLibrary;
            if (UsesNativeLibrary != null)
            {
                element.UsesNativeLibraryList.AddElement(UsesNativeLibrary);
                return;
            }
            var UsesLibrary = child as UsesLibrary;
            if (UsesLibrary != null)
            {
                element.UsesLibraryList.AddElement(UsesLibrary);
                return;
            }
            var Service = child as Service;
            if (Service != null)
            {
                element.ServiceList.AddElement(Service);
                return;
            }
            var Receiver = child as Receiver;
            if (Receiver != null)
            {
                element.ReceiverList.AddElement(Receiver);
                return;
            }
            var Provider = child as Provider;
            if (Provider != null)
            {
                element.ProviderList.AddElement(Provider);
                return;
            }
            var MetaData = child as MetaData;
            if (MetaData != null)
            {
                element.MetaDataList.AddElement(MetaData);
                return;
            }
            var Activity = child as Activity;
            if (Activity != null)
            {
                element.ActivityList.AddElement(Activity);
                return;
            }
            var ActivityAlias = child as ActivityAlias;
            if (ActivityAlias != null)
            {
                element.ActivityAliasList.AddElement(ActivityAlias);
                return;
            }
            var Profileable = child as Profileable;
            if (Profileable != null)
            {
                // Profileable is the only single slot here, so a later profileable child
                // overwrites an earlier one.
                element.Profileable = Profileable;
                return;
            }
            // Reached when none of the nine types matched the child.
            throw new ArgumentNullException(string.Format("Application can not host child of type {0}.", child.GetType()));
        }

        /// <summary>
        /// Lists are written in SetChild order, and Profileable comes last, after all eight lists.
        /// </summary>
        public void Serialize(XmlNode xmlParent, Dictionary< string, string> xmlnsDefinitions, BaseElement container)
        {
            Application element = ManifestUtils.CastElement<Application>(container);
            Serializer.SerializeElement<UsesNativeLibrary>(xmlParent, xmlnsDefinitions, element.UsesNativeLibraryList);
            Serializer.SerializeElement<UsesLibrary>(xmlParent, xmlnsDefinitions, element.UsesLibraryList);
            Serializer.SerializeElement<Service>(xmlParent, xmlnsDefinitions, element.ServiceList);
            Serializer.SerializeElement<Receiver>(xmlParent, xmlnsDefinitions, element.ReceiverList);
            Serializer.SerializeElement<Provider>(xmlParent, xmlnsDefinitions, element.ProviderList);
            Serializer.SerializeElement<MetaData>(xmlParent, xmlnsDefinitions, element.MetaDataList);
            Serializer.SerializeElement<Activity>(xmlParent, xmlnsDefinitions, element.ActivityList);
            Serializer.SerializeElement<ActivityAlias>(xmlParent, xmlnsDefinitions, element.ActivityAliasList);
            Serializer.SerializeElement(xmlParent, xmlnsDefinitions, element.Profileable, false);
        }

        /// <summary>
        /// Recomputes each of the nine fields from the base and mods pair and stores the result
        /// back on the base application.
        /// </summary>
        public void Merge(BaseElement baseElement, BaseElement mods, MergeState mergeState)
        {
            var application  = ManifestUtils.CastElement<Application>(baseElement);
            var applicationMods = ManifestUtils.CastElement<Application>(mods);
            application.UsesNativeLibraryList = Merger.MergeElements<UsesNativeLibrary>(application.UsesNativeLibraryList, applicationMods.UsesNativeLibraryList, mergeState);
            application.UsesLibraryList = Merger.MergeElements<UsesLibrary>(application.UsesLibraryList, applicationMods.UsesLibraryList, mergeState);
            application.ServiceList = Merger.MergeElements<Service>(application.ServiceList, applicationMods.ServiceList, mergeState);
            application.ReceiverList = Merger.MergeElements<Receiver>(application.ReceiverList, applicationMods.ReceiverList, mergeState);
            application.ProviderList = Merger.MergeElements<Provider>(application.ProviderList, applicationMods.ProviderList, mergeState);
            application.MetaDataList = Merger.MergeElements<MetaData>(application.MetaDataList, applicationMods.MetaDataList, mergeState);
            application.ActivityList = Merger.MergeElements<Activity>(application.ActivityList, applicationMods.ActivityList, mergeState);
            application.ActivityAliasList = Merger.MergeElements<ActivityAlias>(application.ActivityAliasList, applicationMods.ActivityAliasList, mergeState);
            application.Profileable = Merger.MergeElements<Profileable>(application.Profileable, applicationMods.Profileable, mergeState);
        }
    }

    /// <summary>
    /// Operator for activity, which holds intent-filter and meta-data lists and a single Layout
    /// slot.
    /// </summary>
    internal class ActivityOperator : IParseable, IOperator, ISerializable, IMergeable
    {
        static readonly string[] m_SupportedChildren = { "intent-filter", "meta-data", "layout" };

        public BaseElement CreateElement() { return new Activity(); }

        public string[] GetSupportedChildrenNames() { return m_SupportedChildren; }

        /// <summary>
        /// IntentFilter is tested first, then MetaData, then Layout. Any other type reaches the
        /// exception.
        /// </summary>
        public void SetChild(BaseElement parent, BaseElement child)
        {
            Activity element = ManifestUtils.CastElement<Activity>(parent);
            var IntentFilter = child as IntentFilter;
            if (IntentFilter != null)
            {
                element.IntentFilterList.AddElement(IntentFilter);
                return;
            }
            var MetaData = child as MetaData;
            if (MetaData != null)
            {
                element.MetaDataList.AddElement(MetaData);
                return;
            }
            var Layout = child as Layout;
            if (Layout != null)
            {
                // Layout is a single slot; a second layout child replaces the first.
                element.Layout = Layout;
                return;
            }
            throw new ArgumentNullException(string.Format("Activity can not host child of type {0}.", child.GetType()));
        }

        public void Serialize(XmlNode xmlParent, Dictionary< string, string> xmlnsDefinitions, BaseElement container)
        {
            Activity element = ManifestUtils.CastElement<Activity>(container);
            Serializer.SerializeElement<IntentFilter>(xmlParent, xmlnsDefinitions, element.IntentFilterList);
            Serializer.SerializeElement<MetaData>(xmlParent, xmlnsDefinitions, element.MetaDataList);
            // Layout is written after all intent filters and meta-data entries.
            Serializer.SerializeElement(xmlParent, xmlnsDefinitions, element.Layout, false);
        }

        /// <summary>
        /// Combines the intent filters, meta-data and Layout of mods with those of the base
        /// activity, using the shared mergeState.
        /// </summary>
        public void Merge(BaseElement baseElement, BaseElement mods, MergeState mergeState)
        {
            var activity  = ManifestUtils.CastElement<Activity>(baseElement);
            var activityMods = ManifestUtils.CastElement<Activity>(mods);
            activity.IntentFilterList = Merger.MergeElements<IntentFilter>(activity.IntentFilterList, activityMods.IntentFilterList, mergeState);
            activity.MetaDataList = Merger.MergeElements<MetaData>(activity.MetaDataList, activityMods.MetaDataList, mergeState);
            // The merged Layout replaces the base slot, as with the other single slots in this
            // file.
            activity.Layout = Merger.MergeElements<Layout>(activity.Layout, activityMods.Layout, mergeState);
        }
    }

    /// <summary>
    /// Operator for intent, which holds a list of data children but only one action.
    /// </summary>
    internal class IntentOperator : IParseable, IOperator, ISerializable, IMergeable
    {
        static readonly string[] m_SupportedChildren = { "data", "action" };

        public BaseElement CreateElement() { return new Intent(); }

        public string[] GetSupportedChildrenNames() { return m_SupportedChildren; }

        /// <summary>
        /// Data is tested before Action; a child of neither type reaches the exception.
        /// </summary>
        public void SetChild(BaseElement parent, BaseElement child)
        {
            Intent element = ManifestUtils.CastElement<Intent>(parent);
            var Data = child as Data;
            if (Data != null)
            {
                element.DataList.AddElement(Data);
                return;
            }
            var Action = child as Action;
            if (Action != null)
            {
                // A second action child replaces the first here, whereas IntentFilterOperator
                // appends actions to a list.
                element.Action = Action;
                return;
            }

            throw new ArgumentNullException(string.Format("Intent can not host child of type {0}.", child.GetType()));
        }

        public void Serialize(XmlNode xmlParent, Dictionary< string, string> xmlnsDefinitions, BaseElement container)
        {
            Intent element = ManifestUtils.CastElement<Intent>(container);
            Serializer.SerializeElement<Data>(xmlParent, xmlnsDefinitions, element.DataList);
            // The single action is written after every data entry.
            Serializer.SerializeElement(xmlParent, xmlnsDefinitions, element.Action, false);
        }

        /// <summary>
        /// Merges the data list and the single action, storing both results back on the base
        /// intent.
        /// </summary>
        public void Merge(BaseElement baseElement, BaseElement mods, MergeState mergeState)
        {
            var intent  = ManifestUtils.CastElement<Intent>(baseElement);
            var intentMods = ManifestUtils.CastElement<Intent>(mods);
            intent.DataList = Merger.MergeElements<Data>(intent.DataList, intentMods.DataList, mergeState);
            intent.Action = Merger.MergeElements<Action>(intent.Action, intentMods.Action, mergeState);
        }
    }

    /// <summary>
    /// Operator for receiver, which accepts the same two child kinds as ServiceOperator and treats
    /// them the same way.
    /// </summary>
    internal class ReceiverOperator : IParseable, IOperator, ISerializable, IMergeable
    {
        /// <summary>
        /// Order is meta-data then intent-filter, the reverse of ActivityOperator, and SetChild and
        /// Serialize follow this order.
        /// </summary>
        static readonly string[] m_SupportedChildren = { "meta-data", "intent-filter" };

        public BaseElement CreateElement() { return new Receiver(); }

        public string[] GetSupportedChildrenNames() { return m_SupportedChildren; }

        /// <summary>
        /// Both children are lists, so every matching child is appended. For example, three
        /// intent-filter children give three entries.
        /// </summary>
        public void SetChild(BaseElement parent, BaseElement child)
        {
            Receiver element = ManifestUtils.CastElement<Receiver>(parent);
            var MetaData = child as MetaData;
            if (MetaData != null)
            {
                element.MetaDataList.AddElement(MetaData);
                return;
            }
            var IntentFilter = child as IntentFilter;
            if (IntentFilter != null)
            {
                element.IntentFilterList.AddElement(IntentFilter);
                return;
            }

            throw new ArgumentNullException(string.Format("Receiver can not host child of type {0}.", child.GetType()));
        }

        /// <summary>
        /// Meta-data entries are written before intent filters.
        /// </summary>
        public void Serialize(XmlNode xmlParent, Dictionary< string, string> xmlnsDefinitions, BaseElement container)
        {
            Receiver element = ManifestUtils.CastElement<Receiver>(container);
            Serializer.SerializeElement<MetaData>(xmlParent, xmlnsDefinitions, element.MetaDataList);
            Serializer.SerializeElement<IntentFilter>(xmlParent, xmlnsDefinitions, element.IntentFilterList);
        }
        /// <summary>
        /// Replaces both base lists with their merged results.
        /// </summary>
        public void Merge(BaseElement baseElement, BaseElement mods, MergeState mergeState)
        {
            var receiver  = ManifestUtils.CastElement<Receiver>(baseElement);
            var receiverMods = ManifestUtils.CastElement<Receiver>(mods);
            receiver.MetaDataList = Merger.MergeElements<MetaData>(receiver.MetaDataList, receiverMods.MetaDataList, mergeState);
            receiver.IntentFilterList = Merger.MergeElements<IntentFilter>(receiver.IntentFilterList, receiverMods.IntentFilterList, mergeState);
        }
    }

    /// <summary>
    /// Operator for service, with the same meta-data and intent-filter lists as ReceiverOperator.
    /// </summary>
    internal class ServiceOperator : IParseable, IOperator, ISerializable, IMergeable
    {
        static readonly string[] m_SupportedChildren = { "meta-data", "intent-filter" };

        public BaseElement CreateElement() { return new Service(); }

        public string[] GetSupportedChildrenNames() { return m_SupportedChildren; }

        /// <summary>
        /// MetaData is tested before IntentFilter; any other child type reaches the exception.
        /// </summary>
        public void SetChild(BaseElement parent, BaseElement child)
        {
            Service element = ManifestUtils.CastElement<Service>(parent);
            var MetaData = child as MetaData;
            if (MetaData != null)
            {
                element.MetaDataList.AddElement(MetaData);
                return;
            }
            var IntentFilter = child as IntentFilter;
            if (IntentFilter != null)
            {
                element.IntentFilterList.AddElement(IntentFilter);
                return;
            }

            throw new ArgumentNullException(string.Format("Service can not host child of type {0}.", child.GetType()));
        }

        /// <summary>
        /// Writes meta-data first, then intent filters, matching the order of the supported-names
        /// array.
        /// </summary>
        public void Serialize(XmlNode xmlParent, Dictionary< string, string> xmlnsDefinitions, BaseElement container)
        {
            Service element = ManifestUtils.CastElement<Service>(container);
            Serializer.SerializeElement<MetaData>(xmlParent, xmlnsDefinitions, element.MetaDataList);
            Serializer.SerializeElement<IntentFilter>(xmlParent, xmlnsDefinitions, element.IntentFilterList);
        }

        /// <summary>
        /// Replaces both base lists with the merged results, so the base service holds the outcome.
        /// </summary>
        public void Merge(BaseElement baseElement, BaseElement mods, MergeState mergeState)
        {
            var service  = ManifestUtils.CastElement<Service>(baseElement);
            var serviceMods = ManifestUtils.CastElement<Service>(mods);
            service.MetaDataList = Merger.MergeElements<MetaData>(service.MetaDataList, serviceMods.MetaDataList, mergeState);
            service.IntentFilterList = Merger.MergeElements<IntentFilter>(service.IntentFilterList, serviceMods.IntentFilterList, mergeState);
        }
    }

    /// <summary>
    /// Operator for provider, whose four child kinds are all repeatable lists.
    /// </summary>
    internal class ProviderOperator : IParseable, IOperator, ISerializable, IMergeable
    {
        /// <summary>
        /// Same order as the SetChild branches and the Serialize calls below.
        /// </summary>
        static readonly string[] m_SupportedChildren = { "meta-data", "grant-uri-permission", "intent-filter", "path-permission" };

        public BaseElement CreateElement() { return new Provider(); }

        public string[] GetSupportedChildrenNames() { return m_SupportedChildren; }

        /// <summary>
        /// Each of the four branches appends to its own list, so repeats accumulate and none
        /// overwrite.
        /// </summary>
        public void SetChild(BaseElement parent, BaseElement child)
        {
            Provider element = ManifestUtils.CastElement<Provider>(parent);
            var MetaData = child as MetaData;
            if (MetaData != null)
            {
                element.MetaDataList.AddElement(MetaData);
                return;
            }
            var GrantUriPermission = child as GrantUriPermission;
            if (GrantUriPermission != null)
            {
                element.GrantUriPermissionList.AddElement(GrantUriPermission);
                return;
            }
            var IntentFilter = child as IntentFilter;
            if (IntentFilter != null)
            {
                element.IntentFilterList.AddElement(IntentFilter);
                return;
            }
            var PathPermission = child as PathPermission;
            if (PathPermission != null)
            {
                element.PathPermissionList.AddElement(PathPermission);
                return;
            }

            throw new ArgumentNullException(string.Format("Provider can not host child of type {0}.", child.GetType()));
        }

        /// <summary>
        /// Output order is meta-data, grant-uri-permission, intent-filter, then path-permission,
        /// whatever order the children were added in.
        /// </summary>
        public void Serialize(XmlNode xmlParent, Dictionary< string, string> xmlnsDefinitions, BaseElement container)
        {
            Provider element = ManifestUtils.CastElement<Provider>(container);
            Serializer.SerializeElement<MetaData>(xmlParent, xmlnsDefinitions, element.MetaDataList);
            Serializer.SerializeElement<GrantUriPermission>(xmlParent, xmlnsDefinitions, element.GrantUriPermissionList);
            Serializer.SerializeElement<IntentFilter>(xmlParent, xmlnsDefinitions, element.IntentFilterList);
            Serializer.SerializeElement<PathPermission>(xmlParent, xmlnsDefinitions, element.PathPermissionList);
        }
        /// <summary>
        /// Merges all four lists and stores each result back on the base provider, leaving mods
        /// unchanged.
        /// </summary>
        public void Merge(BaseElement baseElement, BaseElement mods, MergeState mergeState)
        {
            var provider  = ManifestUtils.CastElement<Provider>(baseElement);
            var providerMods = ManifestUtils.CastElement<Provider>(mods);
            provider.MetaDataList = Merger.MergeElements<MetaData>(provider.MetaDataList, providerMods.MetaDataList, mergeState);
            provider.GrantUriPermissionList = Merger.MergeElements<GrantUriPermission>(provider.GrantUriPermissionList, providerMods.GrantUriPermissionList, mergeState);
            provider.IntentFilterList = Merger.MergeElements<IntentFilter>(provider.IntentFilterList, providerMods.IntentFilterList, mergeState);
            provider.PathPermissionList = Merger.MergeElements<PathPermission>(provider.PathPermissionList, providerMods.PathPermissionList, mergeState);
        }
    }
}
