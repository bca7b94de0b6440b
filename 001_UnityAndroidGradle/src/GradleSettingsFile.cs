/*
 * Models a settings file whose default elements are an include list, plugin management and
 * dependency resolution management. Content passed to SetCustomElementIfSupported is claimed by
 * the include list when it is a quoted include statement or contains the **INCLUDES** marker.
 */
namespace Unity.Android.Gradle
{
    public sealed class GradleSettingsFile : BaseGradleFile
    {
        IncludeList m_IncludeList;
        readonly PluginManagement m_PluginManagement;
        readonly DependencyResolutionManagement m_DependencyResolutionManagement;
        public IncludeList IncludeList => GetElementWithValidation(m_IncludeList);
        public PluginManagement PluginManagement => GetElementWithValidation(m_PluginManagement);
        public DependencyResolutionManagement DependencyResolutionManagement => GetElementWithValidation(m_DependencyResolutionManagement);

        public GradleSettingsFile()
        {
            m_IncludeList = InitDefaultElement(new IncludeList());
            m_PluginManagement = InitDefaultElement(new PluginManagement());
            m_DependencyResolutionManagement = InitDefaultElement(new DependencyResolutionManagement());
        }

        GradleSettingsFile(GradleSettingsFile gradleSettingsFile) : base(gradleSettingsFile)
        {
            m_IncludeList = CloneDefaultElement(gradleSettingsFile.m_IncludeList);
            m_PluginManagement = CloneDefaultElement(gradleSettingsFile.m_PluginManagement);
            m_DependencyResolutionManagement = CloneDefaultElement(gradleSettingsFile.m_DependencyResolutionManagement);
        }

        internal override BaseElement Clone()
        {
            var clone = new GradleSettingsFile(this);
            GradleUtils.SetCopiedDependencies(clone);
            return clone;
        }

        /// <summary>
        /// For example, include ':app' or include ":app" adds :app to the include list and returns
        /// the list. An include whose argument isn't wrapped in matching quotes returns null
        /// without checking for the marker, and so does any other content.
        /// </summary>
        internal override BaseElement SetCustomElementIfSupported(string content)
        {
            var IncludeString = "include ";
            var includesMarker = "**INCLUDES**";
            if (content.StartsWith(IncludeString))
            {
                var includeParam = content.Substring(IncludeString.Length, content.Length - IncludeString.Length);
                if (includeParam.StartsWith('\'') && includeParam.EndsWith('\''))
                {
                    // Trim strips every leading and trailing quote, so include '' adds an empty
                    // name.
                    includeParam = includeParam.Trim('\'');
                    m_IncludeList.AddPluginByName(includeParam);
                    return m_IncludeList;
                }
                if (includeParam.StartsWith('"') && includeParam.EndsWith('"'))
                {
                    includeParam = includeParam.Trim('"');
                    m_IncludeList.AddPluginByName(includeParam);
                    return m_IncludeList;
                }
            }
            else if (content.Contains(includesMarker))
            {
                // The whole line is kept unchanged as a raw Element.
                m_IncludeList.AddElement(new Element(content));
                return m_IncludeList;
            }
            return null;
        }
    }
}
