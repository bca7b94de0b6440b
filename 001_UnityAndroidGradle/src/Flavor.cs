/*
 * Models one named product flavor block. It holds string, string-array and unsigned-integer
 * properties for the application id, proguard files, dimension, SDK and version values and the
 * test runner, plus a nested ndk block. The public constructor uses the flavor name as the block
 * name and creates each property with AssignType.None through InitDefaultElement. The private copy
 * constructor fills the same set from a source flavor with CloneDefaultElement, and Clone runs it
 * and then calls SetCopiedDependencies. Because every property is get-only, a new property must be
 * added to both constructors, or it stays null on clones.
 */
namespace Unity.Android.Gradle
{
    /// <summary>
    /// Represents flavours inside productFlavours block in gradle files.
    /// </summary>
    public sealed class Flavor : BaseBlock
    {
        /// <summary>
        /// Represents applicationId property in flavors block.
        /// Type: <see cref="PropertyString"/>
        /// </summary>
        public PropertyString ApplicationId { get; }

        /// <summary>
        /// Represents applicationIdSuffix property in flavors block.
        /// Type: <see cref="PropertyString"/>
        /// </summary>
        public PropertyString ApplicationIdSuffix { get; }

        /// <summary>
        /// Represents consumerProguardFiles property in flavors block.
        /// Type: <see cref="PropertyStringArray"/>
        /// </summary>
        public PropertyStringArray ConsumerProguardFiles { get; }

        /// <summary>
        /// Represents proguardFiles property in flavors block.
        /// Type: <see cref="PropertyStringArray"/>
        /// </summary>
        public PropertyStringArray ProguardFiles { get; }

        /// <summary>
        /// Represents dimension property in flavors block.
        /// Type: <see cref="PropertyString"/>
        /// </summary>
        public PropertyString Dimension { get; }

        /// <summary>
        /// Represents versionNameSuffix property in flavors block.
        /// Type: <see cref="PropertyString"/>
        /// </summary>
        public PropertyString VersionNameSuffix { get; }

        /// <summary>
        /// Represents minSdkVersion property in flavors block.
        /// Type: <see cref="PropertyUnsignedInteger"/>
        /// </summary>
        public PropertyUnsignedInteger MinSdkVersion { get; }

        /// <summary>
        /// Represents targetSdkVersion property in flavors block.
        /// Type: <see cref="PropertyUnsignedInteger"/>
        /// </summary>
        public PropertyUnsignedInteger TargetSdkVersion { get; }

        /// <summary>
        /// Represents versionCode property in flavors block.
        /// Type: <see cref="PropertyUnsignedInteger"/>
        /// </summary>
        public PropertyUnsignedInteger VersionCode { get; }

        /// <summary>
        /// Represents versionName property in flavors block.
        /// Type: <see cref="PropertyString"/>
        /// </summary>
        public PropertyString VersionName { get; }

        /// <summary>
        /// Represents missingDimensionStrategy property in flavors block.
        /// Type: <see cref="PropertyStringArray"/>
        /// </summary>
        public PropertyStringArray MissingDimensionStrategy { get; }

        /// <summary>
        /// Represents testInstrumentationRunner property in flavors block.
        /// Type: <see cref="PropertyString"/>
        /// </summary>
        public PropertyString TestInstrumentationRunner { get; }

        /// <summary>
        /// Represent the ndk block in this flavor.
        /// Type: <see cref="Ndk"/>.
        /// </summary>
        public Ndk Ndk => GetElementWithValidation(m_Ndk);

        /// <summary>
        /// This is the backing field for Ndk. The public getter passes it through
        /// GetElementWithValidation, while both constructors read and assign it directly.
        /// </summary>
        private readonly Ndk m_Ndk;

        /// <summary>
        /// Initializes a new instance of the <see cref="Flavor"/> class from another instance.
        /// </summary>
        /// <param name="config"></param>
        private Flavor(Flavor config) : base(config)
        {
            // Every property is assigned here from the source, in the same order as in the public
            // constructor. That order differs from the declaration order, with VersionName placed
            // before VersionNameSuffix and the SDK values.
            ApplicationId = CloneDefaultElement(config.ApplicationId);
            ApplicationIdSuffix = CloneDefaultElement(config.ApplicationIdSuffix);
            // The two proguard lists and missingDimensionStrategy are string-array properties, but
            // they are copied through the same CloneDefaultElement call as the single-value ones.
            ConsumerProguardFiles = CloneDefaultElement(config.ConsumerProguardFiles);
            ProguardFiles = CloneDefaultElement(config.ProguardFiles);
            Dimension = CloneDefaultElement(config.Dimension);
            VersionName = CloneDefaultElement(config.VersionName);
            VersionNameSuffix = CloneDefaultElement(config.VersionNameSuffix);
            MinSdkVersion = CloneDefaultElement(config.MinSdkVersion);
            TargetSdkVersion = CloneDefaultElement(config.TargetSdkVersion);
            VersionCode = CloneDefaultElement(config.VersionCode);
            MissingDimensionStrategy = CloneDefaultElement(config.MissingDimensionStrategy);
            TestInstrumentationRunner = CloneDefaultElement(config.TestInstrumentationRunner);
            // The ndk block is copied from the source's private field, so this copy does not pass
            // through GetElementWithValidation.
            m_Ndk = CloneDefaultElement(config.m_Ndk);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the flavor.</param>
        public Flavor(string name) : base(name)
        {
            // The flavor name given to this constructor becomes the block name, while each
            // property name below is fixed text.
            ApplicationId = InitDefaultElement(new PropertyString("applicationId", AssignType.None));
            ApplicationIdSuffix = InitDefaultElement(new PropertyString("applicationIdSuffix", AssignType.None));
            ConsumerProguardFiles = InitDefaultElement(new PropertyStringArray("consumerProguardFiles", AssignType.None));
            ProguardFiles = InitDefaultElement(new PropertyStringArray("proguardFiles", AssignType.None));
            Dimension = InitDefaultElement(new PropertyString("dimension", AssignType.None));
            VersionName = InitDefaultElement(new PropertyString("versionName", AssignType.None));
            VersionNameSuffix = InitDefaultElement(new PropertyString("versionNameSuffix", AssignType.None));
            // minSdkVersion, targetSdkVersion and versionCode are the only PropertyUnsignedInteger
            // properties in a flavor. All the other properties are string or string-array ones.
            MinSdkVersion = InitDefaultElement(new PropertyUnsignedInteger("minSdkVersion", AssignType.None));
            TargetSdkVersion = InitDefaultElement(new PropertyUnsignedInteger("targetSdkVersion", AssignType.None));
            VersionCode = InitDefaultElement(new PropertyUnsignedInteger("versionCode", AssignType.None));
            MissingDimensionStrategy = InitDefaultElement(new PropertyStringArray("missingDimensionStrategy", AssignType.None));
            TestInstrumentationRunner = InitDefaultElement(new PropertyString("testInstrumentationRunner", AssignType.None));
            // The nested ndk block is registered last, after all of the flavor's own properties.
            m_Ndk = InitDefaultElement(new Ndk());
        }

        /// <summary>
        /// Deeply clones this instance.
        /// </summary>
        /// <returns>A new instance of <see cref="Flavor"/></returns>
        internal override BaseElement Clone()
        {
            var clonedFlavor = new Flavor(this);
            // SetCopiedDependencies is called only after the copy constructor has assigned every
            // property and the ndk block.
            clonedFlavor.SetCopiedDependencies();
            return clonedFlavor;
        }
    }
}
