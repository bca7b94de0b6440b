/*
 * Stand-in for the editor's upgrade of custom Android templates. The player settings' part lists
 * the custom templates in the project's Assets/Plugins/Android that the upgrader window converts,
 * each with its stock copy in the Android player (manifests in Apk, Gradle files in
 * Tools/GradleTemplates). The window is opened and given that list, its upgrade button is clicked,
 * and a turn of the editor loop runs the conversion the window defers. Prints the templates found,
 * the window's messages and the templates upgraded (renamed to backups beside the C# script).
 *
 *   EditorHost upgrade-templates FOLDER
 */
using System;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEditor.Android;
using UnityEditor.Android.PostProcessor;
using UnityEngine.UIElements;

namespace EditorHost
{
    public static partial class Program
    {
        static readonly (string name, string stock)[] k_Templates =
        {
            ("AndroidManifest.xml", "Apk/UnityManifest.xml"),
            ("LauncherManifest.xml", "Apk/LauncherManifest.xml"),
            ("mainTemplate.gradle", "Tools/GradleTemplates/mainTemplate.gradle"),
            ("launcherTemplate.gradle", "Tools/GradleTemplates/launcherTemplate.gradle"),
            ("baseProjectTemplate.gradle", "Tools/GradleTemplates/baseProjectTemplate.gradle"),
            ("gradleTemplate.properties", "Tools/GradleTemplates/gradleTemplate.properties"),
            ("settingsTemplate.gradle", "Tools/GradleTemplates/settingsTemplate.gradle"),
        };

        static int UpgradeTemplates(Options options)
        {
            Load(Options.Parse(new[] { "--project", options.Arguments.FirstOrDefault() ?? "." }));
            var templates = k_Templates
                .Select(t => new AndroidTemplatesUpgraderWindow.TemplateData(t.name, Path.Combine(Constants.AndroidPluginPath, t.name), Path.Combine(AndroidPlayer, t.stock)))
                .Where(t => File.Exists(t.UserPath)).ToList();
            templates.ForEach(t => Console.WriteLine("Found: " + t.UserPath));

            AndroidTemplatesUpgraderWindow.ShowWindow();
            var window = EditorWindow.GetWindow<AndroidTemplatesUpgraderWindow>();
            window.UpdateWindow(templates);
            window.rootVisualElement.Q<Button>("upgradeButton").Click();
            EditorApplication.Update();

            foreach (var box in window.rootVisualElement.Children().Where(e => e.name == "messageBox"))
                Console.WriteLine(box.Q<Label>().text);
            var left = templates.Where(t => File.Exists(t.UserPath)).ToList();
            templates.Except(left).ToList().ForEach(t => Console.WriteLine("Upgraded: " + t.UserPath));
            return left.Count == 0 ? 0 : 1;
        }
    }
}
