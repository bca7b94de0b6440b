/*
 * Models the android block of a module build.gradle and the blocks only it holds: aaptOptions,
 * buildTypes with its named build types, bundle with its split settings, and androidComponents.
 * Each block follows the pattern of GradleElements.cs: default children created through
 * InitDefaultElement, mirrored by CloneDefaultElement in the private copy constructor.
 */
using System.Collections.Generic;
using System.Text;

namespace Unity.Android.Gradle
{
    /// <summary>
    /// Block emitted as "android".
    /// </summary>
    public sealed class Android : BaseBlock
    {
        /// <summary>
        /// Default child blocks are kept private, so outside code reaches them only through the
        /// validating properties below.
        /// </summary>
        readonly CompileOptions m_CompileOptions;
        readonly Flavor m_DefaultConfig;
        readonly LintOptions m_LintOptions;
        readonly AaptOptions m_AaptOptions;
        readonly SigningConfigs m_SigningConfigs;
        readonly BuildTypes m_BuildTypes;
        readonly PackagingOptions m_PackagingOptions;
        readonly ProductFlavors m_ProductFlavors;
        readonly Block m_SourceSets;
        readonly AndroidComponents m_AndroidComponents;

        /// <summary>
        /// Simple properties are handed out as they are, without the parent check that the block
        /// properties further down run.
        /// </summary>
        public PropertyString Namespace { get; }
        public PropertyString NdkPath { get; }
        public PropertyUnsignedInteger CompileSdkVersion { get; }
        public PropertyString BuildToolsVersion { get; }
        public PropertyStringArray FlavorDimensions { get; }
        public PropertyStringArray AssetPacks { get; }
        /// <summary>
        /// Each getter runs GetElementWithValidation, which throws InvalidOperationException if the
        /// child's Parent is no longer this block, for example after the child was passed to
        /// AddElement on another block.
        /// </summary>
        public CompileOptions CompileOptions => GetElementWithValidation(m_CompileOptions);
        public Flavor DefaultConfig => GetElementWithValidation(m_DefaultConfig);
        public LintOptions LintOptions => GetElementWithValidation(m_LintOptions);
        public AaptOptions AaptOptions => GetElementWithValidation(m_AaptOptions);
        public SigningConfigs SigningConfigs => GetElementWithValidation(m_SigningConfigs);
        public BuildTypes BuildTypes => GetElementWithValidation(m_BuildTypes);
        public PackagingOptions PackagingOptions => GetElementWithValidation(m_PackagingOptions);
        public ProductFlavors ProductFlavors => GetElementWithValidation(m_ProductFlavors);
        public Block SourceSets => GetElementWithValidation(m_SourceSets);
        public AndroidComponents AndroidComponents => GetElementWithValidation(m_AndroidComponents);

        /// <summary>
        /// The call order fixes the order of DefaultElements, which come before any custom child in
        /// AllElements; flavorDimensions, for instance, is registered after packagingOptions and
        /// before productFlavors.
        /// </summary>
        public Android() : base("android")
        {
            Namespace = InitDefaultElement(new PropertyString("namespace"));
            NdkPath = InitDefaultElement(new PropertyString("ndkPath"));
            CompileSdkVersion = InitDefaultElement(new PropertyUnsignedInteger("compileSdkVersion"));
            BuildToolsVersion = InitDefaultElement(new PropertyString("buildToolsVersion"));
            m_CompileOptions = InitDefaultElement(new CompileOptions());
            // defaultConfig reuses the Flavor class under a fixed block name.
            m_DefaultConfig = InitDefaultElement(new Flavor("defaultConfig"));
            m_LintOptions = InitDefaultElement(new LintOptions());
            m_AaptOptions = InitDefaultElement(new AaptOptions());
            m_SigningConfigs = InitDefaultElement(new SigningConfigs());
            m_BuildTypes = InitDefaultElement(new BuildTypes());
            m_PackagingOptions = InitDefaultElement(new PackagingOptions());
            FlavorDimensions = InitDefaultElement(new PropertyStringArray("flavorDimensions"));
            m_ProductFlavors = InitDefaultElement(new ProductFlavors());
            // AssetPacks uses the EqualsBrackets form, so it is written as assetPacks = [...],
            // while the other array properties here keep their default form.
            AssetPacks = InitDefaultElement(new PropertyStringArray("assetPacks", AssignType.EqualsBrackets));
            // sourceSets has no class of its own; it is a plain Block whose content comes from
            // custom children or a raw body.
            m_SourceSets = InitDefaultElement(new Block("sourceSets"));
            m_AndroidComponents = InitDefaultElement(new AndroidComponents());
        }

        /// <summary>
        /// Mirrors the public constructor step for step, so the clone's default list lines up with
        /// the source's index for index; the base constructor has already cloned the custom
        /// children and pointed them at the clone.
        /// </summary>
        Android(Android android) : base(android)
        {
            Namespace = CloneDefaultElement(android.Namespace);
            NdkPath = CloneDefaultElement(android.NdkPath);
            CompileSdkVersion = CloneDefaultElement(android.CompileSdkVersion);
            BuildToolsVersion = CloneDefaultElement(android.BuildToolsVersion);
            m_CompileOptions = CloneDefaultElement(android.m_CompileOptions);
            m_DefaultConfig = CloneDefaultElement(android.m_DefaultConfig);
            m_LintOptions = CloneDefaultElement(android.m_LintOptions);
            m_AaptOptions = CloneDefaultElement(android.m_AaptOptions);
            m_SigningConfigs = CloneDefaultElement(android.m_SigningConfigs);
            m_BuildTypes = CloneDefaultElement(android.m_BuildTypes);
            m_PackagingOptions = CloneDefaultElement(android.m_PackagingOptions);
            FlavorDimensions = CloneDefaultElement(android.FlavorDimensions);
            m_ProductFlavors = CloneDefaultElement(android.m_ProductFlavors);
            AssetPacks = CloneDefaultElement(android.AssetPacks);
            m_SourceSets = CloneDefaultElement(android.m_SourceSets);
            m_AndroidComponents = CloneDefaultElement(android.m_AndroidComponents);
        }

        /// <summary>
        /// Builds the copy first and only then passes the finished clone to
        /// GradleUtils.SetCopiedDependencies; every Clone override in this file follows the same
        /// two steps.
        /// </summary>
        internal override BaseElement Clone()
        {
            var clone = new Android(this);
            GradleUtils.SetCopiedDependencies(clone);
            return clone;
        }
    }

    /// <summary>
    /// Block emitted as "aaptOptions".
    /// </summary>
    public sealed class AaptOptions : BaseBlock
    {
        public PropertyStringArray NoCompress { get; }
        public PropertyString IgnoreAssetsPattern { get; }

        public AaptOptions() : base("aaptOptions")
        {
            // Both are default children, so removing one by ID clears its value instead of
            // detaching it from the block.
            NoCompress = InitDefaultElement(new PropertyStringArray("noCompress"));
            IgnoreAssetsPattern = InitDefaultElement(new PropertyString("ignoreAssetsPattern"));
        }

        AaptOptions(AaptOptions aaptOptions) : base(aaptOptions)
        {
            NoCompress = CloneDefaultElement(aaptOptions.NoCompress);
            IgnoreAssetsPattern = CloneDefaultElement(aaptOptions.IgnoreAssetsPattern);
        }

        internal override BaseElement Clone()
        {
            var clone = new AaptOptions(this);
            GradleUtils.SetCopiedDependencies(clone);
            return clone;
        }
    }

    /// <summary>
    /// Block emitted as "buildTypes" whose children are BuildType blocks.
    /// </summary>
    public sealed class BuildTypes : BaseBlock
    {
        /// <summary>
        /// Has no default children: each build type is a custom child, so the base copy constructor
        /// alone clones them.
        /// </summary>
        public BuildTypes() : base("buildTypes")
        {
        }

        BuildTypes(BuildTypes buildTypes) : base(buildTypes)
        {
        }

        internal override BaseElement Clone()
        {
            var clone = new BuildTypes(this);
            GradleUtils.SetCopiedDependencies(clone);
            return clone;
        }

        /// <summary>
        /// Adds the build type written as name { }, or returns the one already there.
        /// </summary>
        public BuildType AddBuildTypeByName(string name)
        {
            // AddIfDoesntExist compares block names among custom BuildType children, so calling
            // this with "release" twice returns the first block and leaves the second instance
            // unused.
            return AddIfDoesntExist(new BuildType(name));
        }

        /// <summary>
        /// Adds the build type written as create('name') { }, or returns the one already there.
        /// </summary>
        public BuildType AddBuildTypeCreate(string name)
        {
            // The stored name is the whole create('name') text, so AddBuildTypeCreate("staging")
            // never matches a block added by AddBuildTypeByName("staging"), and both can exist
            // side by side.
            return AddIfDoesntExist(new BuildType($"create('{name}')"));
        }

        /// <summary>
        /// Every block header parsed under buildTypes becomes a BuildType of that name.
        /// </summary>
        internal override BaseBlock AddCustomBlockIfSupported(string name)
        {
            // Routes through AddBuildTypeByName, so a header that names an existing build type
            // reuses that block rather than adding a duplicate.
            return AddBuildTypeByName(name);
        }
    }

    /// <summary>
    /// Named build type block, such as debug or release.
    /// </summary>
    public sealed class BuildType : BaseBlock
    {
        public PropertyBoolean MinifyEnabled { get; }
        public PropertyStringArray ProguardFiles { get; }
        public PropertyBoolean JniDebuggable { get; }
        public PropertyBoolean Debuggable { get; }

        /// <summary>
        /// Renders its value unquoted, for example signingConfig signingConfigs.debug.
        /// </summary>
        public Property<string> SigningConfig { get; }

        public BuildType(string name) : base(name)
        {
            MinifyEnabled = InitDefaultElement(new PropertyBoolean("minifyEnabled"));
            ProguardFiles = InitDefaultElement(new PropertyStringArray("proguardFiles"));
            JniDebuggable = InitDefaultElement(new PropertyBoolean("jniDebuggable"));
            Debuggable = InitDefaultElement(new PropertyBoolean("debuggable"));
            SigningConfig = InitDefaultElement(new Property<string>("signingConfig"));
        }

        /// <summary>
        /// The block name comes from the base copy, so a clone of a create('x') build type keeps
        /// that form.
        /// </summary>
        BuildType(BuildType buildType) : base(buildType)
        {
            MinifyEnabled = CloneDefaultElement(buildType.MinifyEnabled);
            ProguardFiles = CloneDefaultElement(buildType.ProguardFiles);
            JniDebuggable = CloneDefaultElement(buildType.JniDebuggable);
            Debuggable = CloneDefaultElement(buildType.Debuggable);
            SigningConfig = CloneDefaultElement(buildType.SigningConfig);
        }

        internal override BaseElement Clone()
        {
            var clone = new BuildType(this);
            GradleUtils.SetCopiedDependencies(clone);
            return clone;
        }
    }

    /// <summary>
    /// Block emitted as "bundle" with the language, density, abi and texture split settings.
    /// </summary>
    public sealed class Bundle : BaseBlock
    {
        /// <summary>
        /// The four split blocks are default children; as in Android, outside code reaches them
        /// only through the validating properties below.
        /// </summary>
        readonly BundleElement m_Language;
        readonly BundleElement m_Density;
        readonly BundleElement m_Abi;
        readonly BundleElement m_Texture;

        public BundleElement Language => GetElementWithValidation(m_Language);
        public BundleElement Density => GetElementWithValidation(m_Density);
        public BundleElement Abi => GetElementWithValidation(m_Abi);
        public BundleElement Texture => GetElementWithValidation(m_Texture);

        /// <summary>
        /// Each split is a BundleElement with the same EnableSplit property, told apart only by its
        /// name.
        /// </summary>
        public Bundle() : base("bundle")
        {
            m_Language = InitDefaultElement(new BundleElement("language"));
            m_Density = InitDefaultElement(new BundleElement("density"));
            m_Abi = InitDefaultElement(new BundleElement("abi"));
            m_Texture = InitDefaultElement(new BundleElement("texture"));
        }

        Bundle(Bundle bundle) : base(bundle)
        {
            m_Language = CloneDefaultElement(bundle.m_Language);
            m_Density = CloneDefaultElement(bundle.m_Density);
            m_Abi = CloneDefaultElement(bundle.m_Abi);
            m_Texture = CloneDefaultElement(bundle.m_Texture);
        }

        internal override BaseElement Clone()
        {
            var clone = new Bundle(this);
            GradleUtils.SetCopiedDependencies(clone);
            return clone;
        }
    }

    /// <summary>
    /// Named split setting inside the bundle block, written as name { enableSplit = value }.
    /// </summary>
    public sealed class BundleElement : BaseBlock
    {
        public PropertyBoolean EnableSplit { get; }

        public BundleElement(string name) : base(name)
        {
            // AssignType.Equals writes the property as enableSplit = value.
            EnableSplit = InitDefaultElement(new PropertyBoolean("enableSplit", AssignType.Equals));
        }

        BundleElement(BundleElement bundleElement) : base(bundleElement)
        {
            EnableSplit = CloneDefaultElement(bundleElement.EnableSplit);
        }

        internal override BaseElement Clone()
        {
            var clone = new BundleElement(this);
            GradleUtils.SetCopiedDependencies(clone);
            return clone;
        }
    }

    /// <summary>
    /// Block emitted as "androidComponents".
    /// </summary>
    public sealed class AndroidComponents : BaseBlock
    {
        /// <summary>
        /// Starts empty; hooks from AddMetadataFilesToBundleConfig are custom elements, so removing
        /// one by ID detaches it whole, and the base copy constructor carries them into clones.
        /// </summary>
        public AndroidComponents() : base("androidComponents")
        {
        }

        AndroidComponents(AndroidComponents androidComponents) : base(androidComponents)
        {
        }

        internal override BaseElement Clone()
        {
            var clone = new AndroidComponents(this);
            GradleUtils.SetCopiedDependencies(clone);
            return clone;
        }

        /// <summary>
        /// Adds an onVariants hook that adds each file to the bundle metadata under the given
        /// directory, for example com.unity.
        /// </summary>
        public Element AddMetadataFilesToBundleConfig(string directory, List<string> files)
        {
            // The text is built line by line; with directory com.unity and files ["a.txt"], the
            // result is the onVariants line, then variant.bundleConfig.addMetadataFile( with
            // "com.unity", and project.layout.file(project.providers.provider { new File("a.txt")
            // }) indented under it, then a closing ), and finally }).
            var onVariants = new StringBuilder("onVariants(selector().all(), { variant ->");
            // An empty list yields only the opening line and }), a hook with no calls; a null list
            // throws NullReferenceException here.
            foreach (var file in files)
            {
                onVariants.Append("\n    variant.bundleConfig.addMetadataFile(");
                onVariants.Append($"\n        \"{directory}\",");
                // The doubled braces in the interpolated string emit single literal braces around
                // the Groovy closure.
                onVariants.Append($"\n        project.layout.file(project.providers.provider {{ new File(\"{file}\") }})");
                onVariants.Append("\n    )");
            }
            onVariants.Append("\n})");
            // AddElement does not look for an existing hook, so each call appends another
            // onVariants element.
            return AddElement(new Element(onVariants.ToString()));
        }
    }
}
