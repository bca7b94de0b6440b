/*
 * Maps a Gradle file type to a fresh pair of matching file objects and passes them, with the
 * original and modified template paths, to GradleTemplateConverter, while manifests go straight to
 * ManifestTemplateConverter. Both return the generated conversion as a string.
 */
using System;
using System.Collections.Generic;
using Unity.Android.Gradle.Manifest;
using Unity.Android.Types;

namespace Unity.Android.Gradle
{
    internal static class TemplateConverter
    {
        public static string ConvertManifest(string manifestPropertyName, string originalManifestPath, string changedManifestPath)
        {
            return ManifestTemplateConverter.ConvertFile(manifestPropertyName,originalManifestPath, changedManifestPath);
        }

        public static string ConvertGradleFile(string filePropertyName, string originalFilePath, string modifiedFilePath, Type fileType, out List<string> warnings)
        {
            BaseBlock block;
            BaseBlock convertedBlock;
            // Matching is on the type's simple name, so only these five names are accepted and any
            // other throws ArgumentException naming the full type. Each case creates two separate
            // instances of the same class, one passed as block and one as convertedBlock.
            switch (fileType.Name)
            {
                case "ModuleBuildGradleFile":
                    block = new ModuleBuildGradleFile();
                    convertedBlock = new ModuleBuildGradleFile();
                    break;
                case "ProjectLevelBuildGradleFile":
                    block = new ProjectLevelBuildGradleFile();
                    convertedBlock = new ProjectLevelBuildGradleFile();
                    break;
                case "LocalPropertiesFile":
                    block = new LocalPropertiesFile();
                    convertedBlock = new LocalPropertiesFile();
                    break;
                case "GradleSettingsFile":
                    block = new GradleSettingsFile();
                    convertedBlock = new GradleSettingsFile();
                    break;
                case "GradlePropertiesFile":
                    block = new GradlePropertiesFile();
                    convertedBlock = new GradlePropertiesFile();
                    break;
                default:
                    throw new ArgumentException($"Not supported file type {fileType.FullName}");
            }

            return GradleTemplateConverter.ConvertFile(filePropertyName, originalFilePath, modifiedFilePath, block, convertedBlock,out warnings);
        }
    }
}
