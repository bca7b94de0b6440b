/*
 * Models a dependencyResolutionManagement block with a nested repositories block and a
 * repositoriesMode enum property, plus plugin declarations added on request. The public
 * constructor creates both children through InitDefaultElement. The copy constructor takes them
 * from the source through CloneDefaultElement. Clone wraps the copy constructor and then calls
 * SetCopiedDependencies on the copy.
 */
using System;
using System.Linq;

namespace Unity.Android.Gradle
{
    /// <summary>
    /// Target block for doing Gradle operations.
    /// </summary>
    public sealed class DependencyResolutionManagement : BaseBlock
    {
        /// <summary>
        /// Element that represents repositories block in dependencyResolutionManagement gradle block.
        /// </summary>
        public Repositories Repositories => GetElementWithValidation(m_Repositories);

        /// <summary>
        /// This is the backing field for Repositories. Outside code reaches it only through
        /// GetElementWithValidation, while the constructors assign it directly.
        /// </summary>
        private readonly Repositories m_Repositories;

        /// <summary>
        /// Represents repositoriesMode property in dependencyResolutionManagement gradle block.
        /// Type <see cref="RepositoriesMode"/>
        /// </summary>
        public PropertyEnum<RepositoriesMode> RepositoriesMode { get; }

        /// <summary>
        /// Constructor of a new dependencyResolutionManagement block.
        /// </summary>
        public DependencyResolutionManagement() : base("dependencyResolutionManagement")
        {
            m_Repositories = InitDefaultElement(new Repositories());
            // Unlike the properties in the other blocks of this library, repositoriesMode is
            // created with AssignType.SetFunction.
            RepositoriesMode = InitDefaultElement(new PropertyEnum<RepositoriesMode>("repositoriesMode", AssignType.SetFunction));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DependencyResolutionManagement"/> class from another instance.
        /// </summary>
        /// <param name="dependencyResolutionManagement"></param>
        private DependencyResolutionManagement(DependencyResolutionManagement dependencyResolutionManagement) : base(dependencyResolutionManagement)
        {
            // The source's private field is read here, not its Repositories getter, so copying
            // does not go through GetElementWithValidation.
            m_Repositories = CloneDefaultElement(dependencyResolutionManagement.m_Repositories);
            RepositoriesMode = CloneDefaultElement(dependencyResolutionManagement.RepositoriesMode);
        }

        /// <summary>
        /// Adds a GradlePlugin at the beginning of this block.
        /// </summary>
        /// <param name="name">Plugin name</param>
        /// <param name="version">Plugin version</param>
        /// <param name="apply">Whether to apply this plugin to project or not.</param>
        /// <returns>The added GradlePlugin</returns>
        /// <remarks>The insertion will not take place if a element with the same content already exists.</remarks>
        public GradlePlugin AddPlugin(string name, string version, bool apply = true)
        {
            // The result of AddIfDoesntExist is returned rather than the plugin built on this
            // line. When an equal element already exists, the caller gets whatever that method
            // returns for it.
            var pluginFromMavenRepository = new GradlePlugin(name, version, apply);
            return AddIfDoesntExist(pluginFromMavenRepository);
        }

        /// <summary>
        /// Deeply clones this instance.
        /// </summary>
        /// <returns>A new instance of <see cref="DependencyResolutionManagement"/></returns>
        internal override BaseElement Clone()
        {
            var clonedDependencyResolutionManagement = new DependencyResolutionManagement(this);
            clonedDependencyResolutionManagement.SetCopiedDependencies();
            return clonedDependencyResolutionManagement;
        }
    }
}
