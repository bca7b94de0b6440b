/*
 * Supplied: the program calls this class, which the repository does not have (it belongs beside
 * AndroidProjectGradle in Unity.Android.Gradle). It is written from its callers: the Gradle
 * project of a Visual Studio build, which sits in the Visual Studio create info's
 * GradleProjectRelativePath under the output folder.
 */
using System.Collections.Generic;
using System.IO;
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
    }
}
