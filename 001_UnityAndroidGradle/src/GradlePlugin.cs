/*
 * Represents one plugin declaration as a single line of text, built from an id, a version and an
 * apply flag. Each setter stores its value and then rebuilds RawValue through GenerateRaw, so the
 * text follows the fields after each setter call. Clear and CopyTo write the fields directly
 * without calling GenerateRaw. Clone uses the copy constructor, which copies the three values and
 * generates the text again.
 */
using System;

namespace Unity.Android.Gradle
{
    /// <summary>
    /// Gradle plugin block for single declaration
    /// Direct insert into <see cref="PluginManagement"/> for model operation.
    /// Insert into <see cref="Dependencies"/> for  dependency addition.
    /// </summary>
    /// <example>id 'com.example.android.application' version '4.1.2' apply false</example>
    /// <example>version '1.0.0' apply true</example>
    public sealed class GradlePlugin : Element
    {
        /// <summary>
        /// Id property for the gradle plugin block.
        /// </summary>
        public string Id
        {
            get => m_Id;
            set
            {
                m_Id = value;
                GenerateRaw();
            }
        }

        /// <summary>
        /// Version property for the gradle plugin block.
        /// </summary>
        public string Version
        {
            get => m_PluginVersion;
            set
            {
                m_PluginVersion = value;
                GenerateRaw();
            }
        }

        /// <summary>
        /// Apply property for the gradle plugin block.
        /// </summary>
        public bool Apply
        {
            get => m_Apply;
            set
            {
                m_Apply = value;
                GenerateRaw();
            }
        }

        private string m_Id;
        private string m_PluginVersion;
        private bool m_Apply;

        /// <summary>
        /// Constructor for a block.
        /// </summary>
        /// <param name="id">Plugin id.</param>
        /// <param name="version">Plugin version.</param>
        /// <param name="apply">Whether to apply this plugin.</param>
        public GradlePlugin(string id, string version = null, bool apply = true)
        {
            // A null version is allowed and leaves out the version part. apply defaults to true,
            // which adds no text.
            m_Id = id;
            m_PluginVersion = version;
            m_Apply = apply;

            GenerateRaw();
        }

        /// <summary>
        /// Copy constructor for gradle plugin.
        /// </summary>
        /// <param name="gradlePlugin"></param>
        private GradlePlugin(GradlePlugin gradlePlugin) : base(gradlePlugin)
        {
            // The values are read through the source's public getters, and the text is then
            // generated again from them.
            m_Id = gradlePlugin.Id;
            m_PluginVersion = gradlePlugin.Version;
            m_Apply = gradlePlugin.Apply;

            GenerateRaw();
        }

        /// <summary>
        /// Generates a string to be directly injected into the gradle file as a plugin.
        /// </summary>
        /// <returns>Generated plugin 'id' version 'major.minor.revision' apply true|false</returns>
        private void GenerateRaw()
        {
            // Each part is empty when its field is null, or, for the apply part, when apply is
            // true. For id a.b, version 1.0 and apply false the result is id 'a.b' version '1.0'
            // apply false. With only version 1.0 and apply true it is version '1.0'. With an id
            // and no version, the text ends in the space that follows the id part.
            var versionStr = m_PluginVersion != null ? $"version '{m_PluginVersion}'" : "";
            var applyStr = m_Apply ? "" : " apply false";
            var idStr = m_Id != null ? "id '" + m_Id + "' " : "";

            RawValue = $"{idStr}{versionStr}{applyStr}";
        }

        /// <summary>
        /// String representation of the element.
        /// </summary>
        /// <returns>Combination of the element strings.</returns>
        public override string ToString()
        {
            return GetRaw();
        }

        /// <summary>
        /// Overridden <see cref="Element.Clear"/> method.
        /// </summary>
        public override void Clear()
        {
            // The fields go back to the constructor defaults, a null id and version and apply
            // true, before the base Clear runs. RawValue is not generated again from them here.
            m_Apply = true;
            m_PluginVersion = null;
            m_Id = null;
            base.Clear();
        }

        /// <summary>
        /// Overrides the CopyTo method to support deep cloning.
        /// </summary>
        /// <param name="element">Element to copy data to.</param>
        internal override void CopyTo(Element element)
        {
            // The base copy runs first. Then the three fields are written straight onto the
            // target, so GenerateRaw is not called for it.
            base.CopyTo(element);
            var gradlePluginElement = (GradlePlugin)element;
            gradlePluginElement.m_Apply = m_Apply;
            gradlePluginElement.m_PluginVersion = m_PluginVersion;
            gradlePluginElement.m_Id = m_Id;
        }

        /// <inheritdoc cref="BaseElement.Clone"/>
        internal override BaseElement Clone()
        {
            // No SetCopiedDependencies call follows, unlike the block classes in this library.
            return new GradlePlugin(this);
        }
    }
}
