/*
 * Creates build-script block objects on demand from three lookup tables filled once in the static
 * constructor. GetBlock tries a table of parameterless creators keyed by full type name, then a
 * table of creators that take a block name. GetBlockByName maps a script keyword to the same
 * parameterless blocks. Each call builds a new instance, and an unknown key yields null rather
 * than throwing.
 */
using System;
using System.Collections.Generic;

namespace Unity.Android.Gradle
{
    internal static class ElementFactory
    {
        /// <summary>
        /// Keyed by Type.FullName, so callers must pass the namespace-qualified name exactly. These
        /// creators ignore any name passed to GetBlock.
        /// </summary>
        private static readonly Dictionary<string, Func<BaseBlock>> s_Blocks;
        /// <summary>
        /// Lists types that need a name at construction. The name argument of GetBlock is used only
        /// for these.
        /// </summary>
        private static readonly Dictionary<string, Func<string, BaseBlock>> s_NamedBlocks;
        /// <summary>
        /// Keys are matched case-sensitively by the default comparer, so "allprojects" must be all
        /// lowercase while "buildTypes" is camel case. ApplyPluginList and IncludeList have no
        /// keyword entry, so they can be created only by type name.
        /// </summary>
        private static readonly Dictionary<string, Func<BaseBlock>> s_BlocksByName;

        /// <summary>
        /// Runs once before first use. A duplicate key in any initializer makes type initialization
        /// throw, which makes every member of this class unusable.
        /// </summary>
        static ElementFactory()
        {
            s_Blocks = new()
            {
                { typeof(AaptOptions).FullName, () => new AaptOptions() },
                { typeof(AfterEvaluate).FullName, () => new AfterEvaluate() },
                { typeof(AllProjects).FullName, () => new AllProjects() },
                { typeof(Android).FullName, () => new Android() },
                { typeof(ApplyPluginList).FullName, () => new ApplyPluginList() },
                { typeof(Buildscript).FullName, () => new Buildscript() },
                { typeof(BuildTypes).FullName, () => new BuildTypes() },
                { typeof(Bundle).FullName, () => new Bundle() },
                { typeof(CompileOptions).FullName, () => new CompileOptions() },
                { typeof(Dependencies).FullName, () => new Dependencies() },
                { typeof(DependencyResolutionManagement).FullName, () => new DependencyResolutionManagement() },
                { typeof(ExternalNativeBuild).FullName, () => new ExternalNativeBuild() },
                { typeof(IncludeList).FullName, () => new IncludeList() },
                { typeof(LintOptions).FullName, () => new LintOptions() },
                { typeof(Ndk).FullName, () => new Ndk() },
                { typeof(PackagingOptions).FullName, () => new PackagingOptions() },
                { typeof(PluginManagement).FullName, () => new PluginManagement() },
                { typeof(Plugins).FullName, () => new Plugins() },
                { typeof(ProductFlavors).FullName, () => new ProductFlavors() },
                { typeof(Repositories).FullName, () => new Repositories() },
                { typeof(SigningConfigs).FullName, () => new SigningConfigs() },
            };

            s_NamedBlocks = new()
            {
                { typeof(Block).FullName, (name) => new Block(name) },
                { typeof(BuildType).FullName, (name) => new BuildType(name) },
                { typeof(BundleElement).FullName, (name) => new BundleElement(name) },
                { typeof(Flavor).FullName, (name) => new Flavor(name) },
                { typeof(NativeBuildOption).FullName, (name) => new NativeBuildOption(name) },
                { typeof(SigningConfig).FullName, (name) => new SigningConfig(name) },
            };

            s_BlocksByName = new()
            {
                { "aaptOptions", () => new AaptOptions() },
                { "afterEvaluate", () => new AfterEvaluate() },
                { "allprojects", () => new AllProjects() },
                { "android", () => new Android() },
                { "buildscript", () => new Buildscript() },
                { "buildTypes", () => new BuildTypes() },
                { "bundle", () => new Bundle() },
                { "compileOptions", () => new CompileOptions() },
                { "dependencies", () => new Dependencies() },
                { "dependencyResolutionManagement", () => new DependencyResolutionManagement() },
                { "externalNativeBuild", () => new ExternalNativeBuild() },
                { "lintOptions", () => new LintOptions() },
                { "ndk", () => new Ndk() },
                { "packagingOptions", () => new PackagingOptions() },
                { "pluginManagement", () => new PluginManagement() },
                { "plugins", () => new Plugins() },
                { "productFlavors", () => new ProductFlavors() },
                { "repositories", () => new Repositories() },
                { "signingConfigs", () => new SigningConfigs() },
            };
        }

        /// <summary>
        /// The parameterless table is checked first, so for a type listed there the name argument
        /// is discarded. A null type throws from TryGetValue.
        /// </summary>
        public static BaseBlock GetBlock(string type, string name)
        {
            if (s_Blocks.TryGetValue(type, out var creator))
            {
                return creator();
            }

            if (s_NamedBlocks.TryGetValue(type, out var creatorWithName))
            {
                return creatorWithName(name);
            }

            // An unknown type name returns null, so callers must check the result before using it.
            return null;
        }

        /// <summary>
        /// Only parameterless blocks are reachable by keyword. Named blocks such as BuildType or
        /// SigningConfig must be created through GetBlock.
        /// </summary>
        public static BaseBlock GetBlockByName(string name)
        {
            if (s_BlocksByName.TryGetValue(name, out var creator))
            {
                return creator();
            }

            return null;
        }
    }
}
