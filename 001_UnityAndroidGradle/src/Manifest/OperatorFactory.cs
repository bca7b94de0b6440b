/*
 * Looks up the operator object that handles a manifest XML tag. A static table, filled once, maps
 * each tag name to a single instance: either a dedicated operator class or a generic
 * EmptyElement<T> for the element type. GetOperator hands that same instance to every caller, cast
 * to the requested operator interface.
 */
using System.Collections.Generic;

namespace Unity.Android.Gradle.Manifest
{
    static class OperatorFactory
    {
        /// <summary>
        /// Keys use the default case-sensitive string comparer, so "Activity" finds nothing while
        /// "activity" does.
        /// </summary>
        static readonly Dictionary<string, IOperator> m_Operators;

        static OperatorFactory()
        {
            m_Operators = new Dictionary<string, IOperator>
            {
                { "action", new EmptyElement<Action>() },
                { "activity", new ActivityOperator() },
                { "activity-alias", new ActivityAliasOperator() },
                { "application", new ApplicationOperator() },
                { "category", new EmptyElement<Category>() },
                { "compatible-screens", new CompatibleScreensOperator() },
                { "data", new EmptyElement<Data>() },
                { "grant-uri-permission", new EmptyElement<GrantUriPermission>() },
                { "instrumentation", new EmptyElement<Instrumentation>() },
                { "intent", new IntentOperator() },
                { "intent-filter", new IntentFilterOperator() },
                { "layout", new EmptyElement<Layout>() },
                { "manifest", new ManifestOperator() },
                { "meta-data", new EmptyElement<MetaData>() },
                { "package", new EmptyElement<Package>() },
                { "path-permission", new EmptyElement<PathPermission>() },
                { "permission", new EmptyElement<Permission>() },
                { "permission-group", new EmptyElement<PermissionGroup> () },
                { "permission-tree", new EmptyElement<PermissionTree>() },
                { "profileable", new EmptyElement<Profileable>() },
                { "provider", new ProviderOperator() },
                { "queries", new QueriesOperator() },
                { "receiver", new ReceiverOperator() },
                { "screen", new EmptyElement<Screen>() },
                { "service", new ServiceOperator() },
                { "supports-gl-texture", new EmptyElement<SupportsGlTexture>() },
                { "supports-screens", new EmptyElement<SupportsScreens>() },
                { "uses-configuration", new EmptyElement<UsesConfiguration>() },
                { "uses-feature", new EmptyElement<UsesFeature>() },
                { "uses-library", new EmptyElement<UsesLibrary>() },
                { "uses-native-library", new EmptyElement<UsesNativeLibrary>() },
                { "uses-permission", new EmptyElement<UsesPermission>() },
                { "uses-permission-sdk-23", new EmptyElement<UsesPermissionSdk23>() },
                { "uses-sdk", new EmptyElement<UsesSdk>() }
            };
        }

        /// <summary>
        /// Returns null when the tag is unknown or its operator does not implement T. For example,
        /// activity-alias gives its operator for IParseable, ISerializable or IMergeable, since
        /// ActivityAliasOperator implements all three. A null dataType makes TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public static T GetOperator<T>(string dataType) where T : class, IOperator
        {
            if (!m_Operators.TryGetValue(dataType, out var result) || !(result is T t))
                return null;

            return result as T;
        }
    }
}
