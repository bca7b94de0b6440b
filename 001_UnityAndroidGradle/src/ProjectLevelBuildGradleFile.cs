/*
 * Models the project-level build.gradle, whose default element is the plugins block, and the
 * top-level blocks such a file may hold (buildscript, allprojects, afterEvaluate), which the
 * parser creates by keyword and keeps with their children.
 */
namespace Unity.Android.Gradle
{
    public sealed class ProjectLevelBuildGradleFile : BaseGradleFile
    {
        readonly Plugins m_Plugins;

        public Plugins Plugins => GetElementWithValidation(m_Plugins);

        public ProjectLevelBuildGradleFile()
        {
            m_Plugins = InitDefaultElement(new Plugins());
        }

        ProjectLevelBuildGradleFile(ProjectLevelBuildGradleFile file) : base(file)
        {
            m_Plugins = CloneDefaultElement(file.m_Plugins);
        }

        internal override BaseElement Clone()
        {
            var clone = new ProjectLevelBuildGradleFile(this);
            GradleUtils.SetCopiedDependencies(clone);
            return clone;
        }
    }

    /// <summary>
    /// Block emitted as "buildscript".
    /// </summary>
    public sealed class Buildscript : BaseBlock
    {
        public Buildscript() : base("buildscript")
        {
        }

        Buildscript(Buildscript buildscript) : base(buildscript)
        {
        }

        internal override BaseElement Clone()
        {
            var clone = new Buildscript(this);
            GradleUtils.SetCopiedDependencies(clone);
            return clone;
        }
    }

    /// <summary>
    /// Block emitted as "allprojects".
    /// </summary>
    public sealed class AllProjects : BaseBlock
    {
        public AllProjects() : base("allprojects")
        {
        }

        AllProjects(AllProjects allProjects) : base(allProjects)
        {
        }

        internal override BaseElement Clone()
        {
            var clone = new AllProjects(this);
            GradleUtils.SetCopiedDependencies(clone);
            return clone;
        }
    }

    /// <summary>
    /// Block emitted as "afterEvaluate".
    /// </summary>
    public sealed class AfterEvaluate : BaseBlock
    {
        public AfterEvaluate() : base("afterEvaluate")
        {
        }

        AfterEvaluate(AfterEvaluate afterEvaluate) : base(afterEvaluate)
        {
        }

        internal override BaseElement Clone()
        {
            var clone = new AfterEvaluate(this);
            GradleUtils.SetCopiedDependencies(clone);
            return clone;
        }
    }
}
