/*
 * Models a module build.gradle (launcher, unityLibrary or an additional library): the applied
 * plugins, the module repositories and dependencies, and the android block. A parsed line of the
 * form apply plugin: 'name' is claimed by the apply plugin list.
 */
namespace Unity.Android.Gradle
{
    public sealed class ModuleBuildGradleFile : BaseGradleFile
    {
        readonly ApplyPluginList m_ApplyPluginList;
        readonly Repositories m_Repositories;
        readonly Dependencies m_Dependencies;
        readonly Android m_Android;

        public ApplyPluginList ApplyPluginList => GetElementWithValidation(m_ApplyPluginList);
        public Repositories Repositories => GetElementWithValidation(m_Repositories);
        public Dependencies Dependencies => GetElementWithValidation(m_Dependencies);
        public Android Android => GetElementWithValidation(m_Android);

        public ModuleBuildGradleFile()
        {
            m_ApplyPluginList = InitDefaultElement(new ApplyPluginList());
            m_Repositories = InitDefaultElement(new Repositories());
            m_Dependencies = InitDefaultElement(new Dependencies());
            m_Android = InitDefaultElement(new Android());
        }

        ModuleBuildGradleFile(ModuleBuildGradleFile moduleBuildGradleFile) : base(moduleBuildGradleFile)
        {
            m_ApplyPluginList = CloneDefaultElement(moduleBuildGradleFile.m_ApplyPluginList);
            m_Repositories = CloneDefaultElement(moduleBuildGradleFile.m_Repositories);
            m_Dependencies = CloneDefaultElement(moduleBuildGradleFile.m_Dependencies);
            m_Android = CloneDefaultElement(moduleBuildGradleFile.m_Android);
        }

        internal override BaseElement Clone()
        {
            var clone = new ModuleBuildGradleFile(this);
            GradleUtils.SetCopiedDependencies(clone);
            return clone;
        }

        /// <summary>
        /// apply plugin: 'name' or apply plugin: "name" adds name to the apply plugin list and
        /// returns the list; any other content returns null.
        /// </summary>
        internal override BaseElement SetCustomElementIfSupported(string content)
        {
            const string applyPluginString = "apply plugin:";
            if (!content.StartsWith(applyPluginString))
                return null;
            var pluginName = content.Substring(applyPluginString.Length).Trim();
            if (pluginName.Length < 2 || !(pluginName.StartsWith('\'') && pluginName.EndsWith('\'') || pluginName.StartsWith('"') && pluginName.EndsWith('"')))
                return null;
            m_ApplyPluginList.AddPluginByName(pluginName.Substring(1, pluginName.Length - 2));
            return m_ApplyPluginList;
        }
    }

    /// <summary>
    /// Unnamed list of apply plugin: 'name' lines at the top of a module build.gradle.
    /// </summary>
    public sealed class ApplyPluginList : BaseBlock
    {
        public ApplyPluginList()
        {
        }

        ApplyPluginList(ApplyPluginList applyPluginList) : base(applyPluginList)
        {
        }

        internal override BaseElement Clone()
        {
            var clone = new ApplyPluginList(this);
            GradleUtils.SetCopiedDependencies(clone);
            return clone;
        }

        /// <summary>
        /// Adds apply plugin: 'name', or returns the line already there.
        /// </summary>
        public Element AddPluginByName(string name)
        {
            return AddIfDoesntExist(new Element($"apply plugin: '{name}'"));
        }
    }
}
