/*
 * Models an externalNativeBuild block with two NativeBuildOption children, named cmake and
 * ndkBuild, each with its own arguments and path. The public properties return the backing fields
 * directly, with no validation call. Clone copies both fields from the source through
 * CloneDefaultElement and then calls SetCopiedDependencies.
 */
namespace Unity.Android.Gradle
{
    /// <summary>
    /// External native build options for Gradle.
    /// </summary>
    public sealed class ExternalNativeBuild : BaseBlock
    {
        /// <summary>
        /// CMake's build option.
        /// </summary>
        public NativeBuildOption Cmake => m_Cmake;
        private readonly NativeBuildOption m_Cmake;

        /// <summary>
        /// ndk-build's build option.
        /// </summary>
        public NativeBuildOption NdkBuild => m_NdkBuild;
        private readonly NativeBuildOption m_NdkBuild;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalNativeBuild"/> class.
        /// </summary>
        public ExternalNativeBuild() : base("externalNativeBuild")
        {
            // The names passed here become the block names of the two children. Both children have
            // the same NativeBuildOption shape.
            m_Cmake = InitDefaultElement(new NativeBuildOption("cmake"));
            m_NdkBuild = InitDefaultElement(new NativeBuildOption("ndkBuild"));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalNativeBuild"/> class from another instance.
        /// </summary>
        /// <param name="externalNativeBuild"></param>
        private ExternalNativeBuild(ExternalNativeBuild externalNativeBuild) : base(externalNativeBuild)
        {
            // The source's private fields are read, so each child is copied through its own
            // CloneDefaultElement call.
            m_Cmake =  CloneDefaultElement(externalNativeBuild.m_Cmake);
            m_NdkBuild = CloneDefaultElement(externalNativeBuild.m_NdkBuild);
        }

        /// <summary>
        /// Deeply clones this instance.
        /// </summary>
        /// <returns>A new instance of <see cref="ExternalNativeBuild"/></returns>
        internal override BaseElement Clone()
        {
            var clonedExternalNativeBuild = new ExternalNativeBuild(this);
            clonedExternalNativeBuild.SetCopiedDependencies();
            return clonedExternalNativeBuild;
        }
    }
}
