/*
 * Supplied: the program calls this class, which the repository does not have (it belongs beside
 * AndroidProjectGradle in Unity.Android.Gradle). It is written from its callers: the Gradle
 * project of a Visual Studio build, which sits in the Visual Studio create info's
 * GradleProjectRelativePath under the output folder. Its intermediate Gradle files, their ".xml"
 * forms and the list of those take the relative paths the Gradle create info holds for the files
 * (the editor's ".template" names), where the editor's project-file callback looks for them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Android.Gradle;
using Unity.Android.Types;

namespace AndroidPlayerBuildProgram
{
    class AndroidProjectVisualStudioGradle : AndroidProjectGradle
    {
        readonly AndroidVisualStudioProjectCreateInfo m_VisualStudioCreateInfo;

        public AndroidProjectVisualStudioGradle(string outputPath, AndroidVisualStudioProjectCreateInfo visualStudioCreateInfo,
            AndroidGradleProjectCreateInfo createInfo, IReadOnlyList<AndroidTargetDeviceType> deviceTypes)
            : base(outputPath, createInfo, deviceTypes)
        {
            m_VisualStudioCreateInfo = visualStudioCreateInfo;
        }

        protected override string GradleProjectPath => Path.Combine(ProjectOutputPath, m_VisualStudioCreateInfo.GradleProjectRelativePath);

        Dictionary<string, string> m_RelativePaths;

        /// <summary>001's relative path of an intermediate file, or of its ".xml" form, as the create info holds it.</summary>
        string Relative(string path) => path.EndsWith(".xml") ? Relative(path[..^4]) + ".xml" : (m_RelativePaths ??= new Dictionary<string, string>
        {
            [ProjectLevelBuildGradleRelativePath] = CreateInfo.BaseProjectBuildGradleRelativePath,
            [UnityLibraryBuildGradleRelativePath] = CreateInfo.UnityLibraryBuildGradleRelativePath,
            [LauncherBuildGradleRelativePath] = CreateInfo.LauncherBuildGradleRelativePath,
            [GradleSettingsRelativePath] = CreateInfo.GradleSettingsRelativePath,
            [GradlePropertiesRelativePath] = CreateInfo.GradlePropertiesRelativePath,
            [LocalPropertiesRelativePath] = CreateInfo.LocalPropertiesRelativePath,
            [UnityProguardRelativePath] = CreateInfo.UnityProguardRelativePath,
        }).GetValueOrDefault(path, path);

        /// <summary>A path under the artifacts' Gradle folder resolved again: 001 keys the ".xml" forms by its own names.</summary>
        string ResolveXml(string path) => path.StartsWith(ArtifactsGradlePath) ? ResolveArtifactsPath(path.Substring(ArtifactsGradlePath.Length + 1)) : path;

        protected override string ResolveArtifactsPath(string path) => base.ResolveArtifactsPath(Relative(path));

        public override Dictionary<string, string> GenerateFileContents()
        {
            var list = Path.Combine(ArtifactsPath, IntermediateFiles);
            return base.GenerateFileContents().ToDictionary(f => ResolveXml(f.Key), f => f.Key != list ? f.Value
                : string.Concat(f.Value.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Select(l => Relative(l) + Environment.NewLine)));
        }

        public override IReadOnlyList<string> GetTargetFiles() => base.GetTargetFiles().Select(ResolveXml).ToList();
    }
}
