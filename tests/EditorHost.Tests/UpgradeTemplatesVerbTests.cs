/*
 * Runs upgrade-templates on a project whose custom main Gradle template differs from the stock one
 * by a single dependency. It checks that the template becomes a modifier script and is renamed to
 * a backup, and that scripts from earlier upgrades are kept.
 */
using System;
using System.IO;
using Xunit;

namespace EditorHost.Tests
{
    public class UpgradeTemplatesVerbTests
    {
        /// <summary>A custom main template with an added dependency becomes the C# script and is backed up; earlier scripts are kept.</summary>
        [Fact]
        public void UpgradeTemplates_ConvertsTheCustomTemplateToAScript()
        {
            var project = Directory.CreateTempSubdirectory("project").FullName;
            var plugins = Directory.CreateDirectory(Path.Combine(project, "Assets", "Plugins", "Android")).FullName;
            var stock = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "AndroidPlayer", "Tools", "GradleTemplates", "mainTemplate.gradle"));
            // The marker stays and the dependency line follows it, so this one line is the only
            // difference from the stock text to convert.
            File.WriteAllText(Path.Combine(plugins, "mainTemplate.gradle"), stock.Replace("**DEPS**", "**DEPS**    implementation 'x:y:1.0'\n"));
            // A script and its backup from two earlier upgrades: both are kept.
            var scripts = Directory.CreateDirectory(Path.Combine(project, "Assets", "Editor", "Android")).FullName;
            File.WriteAllText(Path.Combine(scripts, "ModifyProjectScript.cs"), "// second upgrade\n");
            File.WriteAllText(Path.Combine(scripts, "ModifyProjectScript.cs.BACKUP"), "// first upgrade\n");

            var (exitCode, output) = EditorProcess.Run("upgrade-templates", project);

            // Passing the output as the message shows what the verb printed if it fails.
            Assert.True(exitCode == 0, output);
            Assert.Contains("Upgraded: Assets/Plugins/Android/mainTemplate.gradle", output);
            Assert.False(File.Exists(Path.Combine(plugins, "mainTemplate.gradle")));
            Assert.True(File.Exists(Path.Combine(plugins, "mainTemplate.gradle.backup")));
            Assert.Contains("projectFiles.UnityLibraryBuildGradle.Dependencies.AddDependencyImplementationRaw(\"'x:y:1.0'\");",
                File.ReadAllText(Path.Combine(scripts, "ModifyProjectScript.cs")));
            Assert.Equal("// first upgrade\n", File.ReadAllText(Path.Combine(scripts, "ModifyProjectScript.cs.BACKUP")));
            // Exactly one file still holds the second upgrade's text, so the old script was moved
            // aside and not overwritten. It sits under a name other than the existing .BACKUP,
            // which still holds the first upgrade.
            Assert.Single(Directory.GetFiles(scripts), f => File.ReadAllText(f) == "// second upgrade\n");
        }
    }
}
