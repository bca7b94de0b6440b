/*
 * Runs every concrete Android project-file modifier found in the editor during an Android player
 * build and folds their edits into one set of generated project files. Setup asks each modifier
 * for its dependency files, given as paths or asset GUIDs, resolves them to absolute paths, and
 * merges the extra output files each one declares into a single context. ModifyAndroidProjectFiles
 * loads the generated manifests and Gradle files from the artifacts folder and gives each modifier
 * in turn fresh clones. It merges that modifier's edits back into the shared originals, tracking
 * each file with its own merge state, and throws BuildFailedException if any conflict was
 * recorded. Otherwise it writes the merged files, copies the ones it could not parse, and writes
 * every extra file the modifiers declared. Both public methods first rebuild the shared static
 * modifier list through CollectProcessors, so both see the same ordered set of modifiers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NiceIO;
using UnityEditor.Build;
using UnityEditor.Build.Reporting;
using Unity.Android.Gradle;
using UnityEditor;
using UnityEngine;

namespace UnityEditor.Android.PostProcessor
{
    /// <summary>
    /// Stateless apart from the static modifier list, which is replaced at the start of each public
    /// call.
    /// </summary>
    class ProcessModifyProjectFilesCallbacks
    {
        /// <summary>
        /// One instance per concrete AndroidProjectFilesModifier subclass, in the order
        /// CollectProcessors sets; Setup and ModifyAndroidProjectFiles iterate it in that order.
        /// </summary>
        static List<AndroidProjectFilesModifier> buildModifyAndroidProjectFilesProcessors;

        /// <summary>
        /// Appends all four kinds of extra output path from mergeFrom onto mergeTo, keeping their
        /// order; nothing here filters or checks the paths.
        /// </summary>
        static void MergeOutputs(AndroidProjectFilesModifierContext.AdditionalOutputs mergeTo, AndroidProjectFilesModifierContext.AdditionalOutputs mergeFrom)
        {
            foreach (string file in mergeFrom.AdditionalManifests)
                mergeTo.AddManifestFile(file);

            foreach (string file in mergeFrom.AdditionalGradleProperties)
                mergeTo.AddGradlePropertiesFile(file);

            foreach (string file in mergeFrom.AdditionalGradleSettings)
                mergeTo.AddGradleSettingsFile(file);

            foreach (string file in mergeFrom.AdditionalBuildGradleFiles)
                mergeTo.AddBuildGradleFile(file);
        }

        /// <summary>
        /// Builds one context for the whole build: Outputs is the concatenation of every modifier's
        /// declared outputs, and Dependencies.DependencyFiles is the de-duplicated set of absolute
        /// dependency paths plus each modifier's own assembly file.
        /// </summary>
        public static AndroidProjectFilesModifierContext Setup()
        {
            CollectProcessors();

            AndroidProjectFilesModifierContext finalSetupContext = new AndroidProjectFilesModifierContext();
            var dependencyFiles = new HashSet<string>();

            foreach (AndroidProjectFilesModifier processor in buildModifyAndroidProjectFilesProcessors)
            {
                var type = processor.GetType();
                var assembly = type.Assembly;
                // Added before Setup is called, so a modifier whose Setup returns null still
                // contributes its assembly location as a dependency.
                dependencyFiles.Add(assembly.Location);
                Console.WriteLine($"    Call \"{type.FullName}.Setup\" from assembly '{assembly.GetName().Name}'");
                var setupContext = processor.Setup();
                if (setupContext == null)
                    continue;

                // dataPath is the project's Assets folder, so its Parent is the project root; for
                // example with dataPath "/Proj/Assets", the input "Config/a.json" becomes
                // "/Proj/Config/a.json" while an absolute input is kept as given.
                var projectPath = Application.dataPath;
                if (setupContext.Dependencies.DependencyFiles != null)
                {
                    // The Select is lazy, so this lambda and its warning run only when UnionWith
                    // consumes it; a path that does not exist is still added, only with a warning.
                    var fullPaths = setupContext.Dependencies.DependencyFiles.Select(input =>
                    {
                        var path = new NPath(input);

                        path = path.IsRelative ? new NPath(projectPath).Parent.Combine(path).ToString() : path.ToString();

                        if (!path.Exists())
                            Debug.LogWarning($"Specified dependency file {path} does not exist on the build start.");
                        return path.ToString();
                    });

                    dependencyFiles.UnionWith(fullPaths);
                }

                if (setupContext.Dependencies.DependencyFilesAsGUIDs != null)
                {
                    // Determine dependency files based on list of GUIDs and global dependencies
                    var resolvedGUIDsToPaths = setupContext.Dependencies.DependencyFilesAsGUIDs.Select(inputGuid =>
                    {
                        // GUIDToAssetPath returns a project-relative path such as "Assets/x.txt",
                        // which is then joined to the project root like a relative dependency
                        // path; an unknown GUID yields an empty string.
                        var path = AssetDatabase.GUIDToAssetPath(inputGuid);
                        if (string.IsNullOrEmpty(path))
                        {
                            Debug.LogWarning($"Specified dependency asset with GUID {inputGuid} does not exist in the project. The dependency will not be added.");
                            // Null marks an unresolved GUID and is dropped by the Where below, so
                            // it never reaches the dependency set.
                            return null;
                        }

                        var nPath = new NPath(path);
                        return (nPath.IsRelative ? new NPath(projectPath).Parent.Combine(nPath).ToString() : nPath.ToString());
                    }).Where(d => d != null);

                    dependencyFiles.UnionWith(resolvedGUIDsToPaths);
                }

                // Declared extra outputs are gathered only from modifiers whose Setup returned a
                // context.
                MergeOutputs(finalSetupContext.Outputs, setupContext.Outputs);
            }

            // The HashSet keeps each path once even when several modifiers, or a modifier and an
            // assembly, name the same file.
            finalSetupContext.Dependencies.DependencyFiles = dependencyFiles.ToArray();

            return finalSetupContext;
        }

        /// <summary>
        /// Loads the generated project files, lets each modifier edit clones of them, merges the
        /// edits into the originals, fails on conflicts, and then writes every result under
        /// ProjectPath at the same relative path it had under the artifacts folder.
        /// </summary>
        public static void ModifyAndroidProjectFiles(AndroidPlayerBuildProgram.Data.AndroidProjectFileArgs androidProjectFiles)
        {
            CollectProcessors();

            var projectFiles = new AndroidProjectFiles();

            // Name all the project files as found by bee driver
            // instead of maintaining a list for each one, we get list of artifacts and get corresponding metadata from there
            var artifactsPath = new NPath(androidProjectFiles.ArtifactsPath);
            // Gradle-related files and manifests are read from two separate subfolders of the
            // artifacts folder.
            var gradleArtifacts = artifactsPath.Combine(AndroidProjectGradle.GradleName);
            var manifestArtifacts = artifactsPath.Combine(AndroidProjectGradle.ManifestName);

            var projectPath = new NPath(androidProjectFiles.ProjectPath);
            // The intermediate-files list holds one relative path per line; any line ending is
            // accepted and blank lines are dropped, and GetMetaDataPathIfExists checks its entries
            // to decide which files have a parsed ".xml" form.
            var intermediateFiles = artifactsPath.Combine(AndroidProjectGradle.IntermediateFiles).ReadAllText()
                .Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            var projectModifierContext = new AndroidProjectFilesModifierContext();

            // Manifests are read without any existence check, so both must be present in the
            // artifacts folder or loading throws.
            var launcherManifestPath = manifestArtifacts.Combine(androidProjectFiles.LauncherManifestPath);
            var libraryManifestPath = manifestArtifacts.Combine(androidProjectFiles.LibraryManifestPath);

            // For example a LauncherBuildGradlePath of "launcher/build.gradle" is looked up as
            // "launcher/build.gradle.xml"; if that exact entry is listed, the metadata path is
            // under gradleArtifacts, otherwise null, which later makes LoadGradleFile return null
            // and the plain file be copied instead of regenerated.
            var launcherBuildGradleMetadataPath = GetMetaDataPathIfExists($"{androidProjectFiles.LauncherBuildGradlePath}.xml", intermediateFiles, gradleArtifacts);
            var libraryBuildGradleMetadataPath = GetMetaDataPathIfExists($"{androidProjectFiles.LibraryBuildGradlePath}.xml", intermediateFiles, gradleArtifacts);
            var projectLevelBuildGradleMetadataPath = GetMetaDataPathIfExists($"{androidProjectFiles.ProjectLevelBuildGradlePath}.xml", intermediateFiles, gradleArtifacts);
            var gradlePropertiesMetadataPath = GetMetaDataPathIfExists($"{androidProjectFiles.GradlePropertiesPath}.xml", intermediateFiles, gradleArtifacts);
            var gradleSettingsMetadataPath = GetMetaDataPathIfExists($"{androidProjectFiles.GradleSettingsPath}.xml", intermediateFiles, gradleArtifacts);
            var localPropertiesMetadataPath = GetMetaDataPathIfExists($"{androidProjectFiles.LocalPropertiesPath}.xml", intermediateFiles, gradleArtifacts);

            // These plain-text source paths are used only when a file has no parsed form and must
            // be copied verbatim.
            var launcherBuildGradlePath = gradleArtifacts.Combine(androidProjectFiles.LauncherBuildGradlePath);
            var libraryBuildGradlePath = gradleArtifacts.Combine(androidProjectFiles.LibraryBuildGradlePath);
            var projectLevelBuildGradlePath = gradleArtifacts.Combine(androidProjectFiles.ProjectLevelBuildGradlePath);
            var gradlePropertiesPath = gradleArtifacts.Combine(androidProjectFiles.GradlePropertiesPath);
            var gradleSettingsPath = gradleArtifacts.Combine(androidProjectFiles.GradleSettingsPath);
            var localPropertiesPath = gradleArtifacts.Combine(androidProjectFiles.LocalPropertiesPath);
            var unityProguardPath = gradleArtifacts.Combine(androidProjectFiles.UnityProguardPath);
            var userProguardPath = gradleArtifacts.Combine(androidProjectFiles.UserProguardPath);

            // Unlike the main files, these metadata paths are built without consulting the
            // intermediate list; LoadGradleFile returns null for any whose ".xml" file does not
            // exist.
            var additionalLibrariesBuildGradleMetadataPaths = androidProjectFiles.AdditionalLibrariesBuildGradlePaths
                .Select(p => new KeyValuePair<string, NPath>(p, gradleArtifacts.Combine($"{p}.xml"))).ToDictionary(pair => pair.Key, pair => pair.Value);

            var additionalLibrariesBuildGradlePaths = androidProjectFiles.AdditionalLibrariesBuildGradlePaths
                .Select(p => new KeyValuePair<string, NPath>(p, gradleArtifacts.Combine(p))).ToDictionary(pair => pair.Key, pair => pair.Value);

            // Keyed by the library's relative build.gradle path; the same keys index the plain
            // paths and the merge states below.
            var additionalLibrariesBuildGradleFiles = additionalLibrariesBuildGradleMetadataPaths.Select(p => new KeyValuePair<string, ModuleBuildGradleFile>(p.Key, LoadGradleFile<ModuleBuildGradleFile>(p.Value)))
                .Where(pair => pair.Value != null).ToDictionary(pair => pair.Key, pair => pair.Value);

            var launcherBuildGradleFile = LoadGradleFile<ModuleBuildGradleFile>(launcherBuildGradleMetadataPath);
            var libraryBuildGradleFile = LoadGradleFile<ModuleBuildGradleFile>(libraryBuildGradleMetadataPath);
            var projectLevelBuildGradleFile = LoadGradleFile<ProjectLevelBuildGradleFile>(projectLevelBuildGradleMetadataPath);
            var gradlePropertiesFile = LoadGradleFile<GradlePropertiesFile>(gradlePropertiesMetadataPath);
            var gradleSettingsFile = LoadGradleFile<GradleSettingsFile>(gradleSettingsMetadataPath);
            var localPropertiesFile = LoadGradleFile<LocalPropertiesFile>(localPropertiesMetadataPath);
            var launcherManifestFile = LoadManifest(launcherManifestPath);
            var libraryManifestFile = LoadManifest(libraryManifestPath);

            var conflicts = new System.Text.StringBuilder();
            var log = new System.Text.StringBuilder();
            // A merge state exists only for files that were parsed; the null-conditional calls
            // later skip the others.
            var launcherManifestMergeState = launcherManifestFile != null ? new Unity.Android.Gradle.Manifest.MergeState() : null;
            var libraryManifestMergeState = libraryManifestFile != null ? new Unity.Android.Gradle.Manifest.MergeState() : null;
            var launcherBuildGradleMergeState = launcherBuildGradleFile != null ? new MergeState() : null;
            var libraryBuildGradleMergeState = libraryBuildGradleFile != null ? new MergeState() : null;
            var projectLevelBuildGradleMergeState = projectLevelBuildGradleFile != null ? new MergeState() : null;
            var gradleSettingsMergeState = gradleSettingsFile != null ? new MergeState() : null;
            var gradlePropertiesMergeState = gradlePropertiesFile != null ? new MergeState() : null;

            // Attach one Merge State per additional library
            var additionalLibrariesBuildGradleMergeState = androidProjectFiles.AdditionalLibrariesBuildGradlePaths.Select(l => new KeyValuePair<string, MergeState>(l, new MergeState())).ToDictionary(pair => pair.Key, pair => pair.Value);


            // Registers a declared extra file with null content as a placeholder; the modifier
            // must assign the content in OnModifyAndroidProjectFiles, or the write step at the end
            // throws. The same projectFiles object is reused for all modifiers, so these
            // registrations accumulate across them.
            void storeManifest(string path) => projectFiles.AdditionalManifestsDictionary.Add(path, null);
            void storeGradleProperties(string path) => projectFiles.AdditionalGradlePropertiesDictionary.Add(path, null);
            void storeGradleSettings(string path) => projectFiles.AdditionalGradleSettingsDictionary.Add(path, null);
            void storeBuildGradle(string path) => projectFiles.AdditionalBuildGradleFilesDictionary.Add(path, null);

            // Merges go into the original objects, so each modifier's clones include the merged
            // edits of every modifier before it.
            foreach (var processor in buildModifyAndroidProjectFilesProcessors)
            {
                projectFiles.LauncherManifest = launcherManifestFile.Clone();
                projectFiles.UnityLibraryManifest = libraryManifestFile.Clone();
                projectFiles.LauncherBuildGradle = (ModuleBuildGradleFile)launcherBuildGradleFile?.Clone();
                projectFiles.UnityLibraryBuildGradle = (ModuleBuildGradleFile)libraryBuildGradleFile?.Clone();
                projectFiles.ProjectLevelBuildGradle = (ProjectLevelBuildGradleFile)projectLevelBuildGradleFile?.Clone();
                projectFiles.GradleSettings = (GradleSettingsFile)gradleSettingsFile?.Clone();
                projectFiles.GradleProperties = (GradlePropertiesFile)gradlePropertiesFile?.Clone();

                projectFiles.AdditionalLibrariesBuildGradleFiles = new ReadOnlyDictionary<string, ModuleBuildGradleFile>(additionalLibrariesBuildGradleFiles.Select(p => new KeyValuePair<string, ModuleBuildGradleFile>(p.Key, (ModuleBuildGradleFile)p.Value.Clone())).ToDictionary(pair => pair.Key, pair => pair.Value));

                var type = processor.GetType();
                var assembly = type.Assembly;
                Console.WriteLine($"    Call \"{type.FullName}.OnModifyAndroidProjectFiles\" from assembly '{assembly.GetName().Name}'");
                // Setup is called a second time here so the extra files it declares are registered
                // on projectFiles before this modifier edits them.
                var setupContext = processor.Setup();
                if (setupContext != null)
                {
                    MergeOutputs(projectModifierContext.Outputs, setupContext.Outputs);

                    setupContext.Outputs.AdditionalManifests.ForEach(storeManifest);
                    setupContext.Outputs.AdditionalGradleProperties.ForEach(storeGradleProperties);
                    setupContext.Outputs.AdditionalGradleSettings.ForEach(storeGradleSettings);
                    setupContext.Outputs.AdditionalBuildGradleFiles.ForEach(storeBuildGradle);
                }

                // The modifier only ever edits the clones; its changes reach the originals through
                // the merges that follow.
                processor.OnModifyAndroidProjectFiles(projectFiles);

                // The first argument receives the merge and is what is written out at the end; the
                // per-file merge state persists across modifiers so edits from different modifiers
                // can be compared.
                if (launcherManifestFile != null) Unity.Android.Gradle.Manifest.Merger.MergeElements(launcherManifestFile.Manifest, projectFiles.LauncherManifest.Manifest, launcherManifestMergeState);
                if (libraryManifestFile != null) Unity.Android.Gradle.Manifest.Merger.MergeElements(libraryManifestFile.Manifest, projectFiles.UnityLibraryManifest.Manifest, libraryManifestMergeState);
                if (launcherBuildGradleFile != null) Merger.MergeElements(launcherBuildGradleFile, projectFiles.LauncherBuildGradle, launcherBuildGradleMergeState);
                if (libraryBuildGradleFile != null) Merger.MergeElements(libraryBuildGradleFile, projectFiles.UnityLibraryBuildGradle, libraryBuildGradleMergeState);
                if (projectLevelBuildGradleFile != null) Merger.MergeElements(projectLevelBuildGradleFile, projectFiles.ProjectLevelBuildGradle, projectLevelBuildGradleMergeState);
                if (gradlePropertiesFile != null) Merger.MergeElements(gradlePropertiesFile, projectFiles.GradleProperties, gradlePropertiesMergeState);
                if (gradleSettingsFile != null) Merger.MergeElements(gradleSettingsFile, projectFiles.GradleSettings, gradleSettingsMergeState);

                // Each additional library's clone is merged into its original using that library's
                // own merge state, looked up by the same key.
                foreach (var buildGradlePair in additionalLibrariesBuildGradleFiles)
                {
                    var mergedBuildGradle = projectFiles.AdditionalLibrariesBuildGradleFiles[buildGradlePair.Key];
                    var mergeState = additionalLibrariesBuildGradleMergeState[buildGradlePair.Key];
                    Merger.MergeElements(buildGradlePair.Value, mergedBuildGradle, mergeState);
                }

                // Run once per modifier, right after its edits are merged, passing the
                // ResolvedElements of that modifier's copy along with the label used in messages.
                launcherManifestMergeState?.ResolveConflicts("Launcher Manifest", projectFiles.LauncherManifest.Manifest.ResolvedElements);
                libraryManifestMergeState?.ResolveConflicts("Unity Library Manifest", projectFiles.UnityLibraryManifest.Manifest.ResolvedElements);
                launcherBuildGradleMergeState?.ResolveConflicts("Launcher BuildGradle", projectFiles.LauncherBuildGradle.ResolvedElements);
                libraryBuildGradleMergeState?.ResolveConflicts("Unity Library BuildGradle", projectFiles.UnityLibraryBuildGradle.ResolvedElements);
                projectLevelBuildGradleMergeState?.ResolveConflicts("Project Level BuildGradle", projectFiles.ProjectLevelBuildGradle.ResolvedElements);
                gradleSettingsMergeState?.ResolveConflicts("Gradle Settings (settings.gradle)", projectFiles.GradleSettings.ResolvedElements);
                gradlePropertiesMergeState?.ResolveConflicts("Gradle Properties (gradle.properties)", projectFiles.GradleProperties.ResolvedElements);
            }

            // Conflicts are read only after all modifiers have run; for an unparsed file the state
            // is null and the collector adds nothing.
            CollectManifestLogs("Launcher Manifest", launcherManifestMergeState?.Conflicts, conflicts);
            CollectManifestLogs("Library Manifest", libraryManifestMergeState?.Conflicts, conflicts);
            CollectGradleFileLogs("Launcher BuildGradle", launcherBuildGradleMergeState?.Conflicts, conflicts);
            CollectGradleFileLogs("Unity Library BuildGradle", libraryBuildGradleMergeState?.Conflicts, conflicts);
            CollectGradleFileLogs("Project Level BuildGradle", projectLevelBuildGradleMergeState?.Conflicts, conflicts);
            CollectGradleFileLogs("Gradle Settings (settings.gradle)", gradleSettingsMergeState?.Conflicts, conflicts);
            CollectGradleFileLogs("Gradle Properties (gradle.properties)", gradlePropertiesMergeState?.Conflicts, conflicts);

            CollectManifestLogs("Launcher Manifest", launcherManifestMergeState?.Log, log);
            CollectManifestLogs("Library Manifest", libraryManifestMergeState?.Log, log);
            CollectGradleFileLogs("Launcher BuildGradle", launcherBuildGradleMergeState?.Log, log);
            CollectGradleFileLogs("Unity Library BuildGradle", libraryBuildGradleMergeState?.Log, log);
            CollectGradleFileLogs("Project Level BuildGradle", projectLevelBuildGradleMergeState?.Log, log);
            CollectGradleFileLogs("Gradle Settings (settings.gradle)", gradleSettingsMergeState?.Log, log);
            CollectGradleFileLogs("Gradle Properties (gradle.properties)", gradlePropertiesMergeState?.Log, log);

            // Additional libraries are resolved here, once after all modifiers, using the
            // ResolvedElements of the original file rather than a per-modifier copy.
            foreach (var lib in additionalLibrariesBuildGradleMergeState)
            {
                if (!additionalLibrariesBuildGradleFiles.TryGetValue(lib.Key, out var outFile))
                    continue;
                lib.Value.ResolveConflicts($"BuildGradle ({lib.Key})", outFile.ResolvedElements);

                CollectGradleFileLogs($"BuildGradle ({lib.Key})", lib.Value.Conflicts, conflicts);
                CollectGradleFileLogs($"BuildGradle ({lib.Key})", lib.Value.Log, log);
            }

            // The log is printed before the conflict check, so the applied changes are visible
            // even when the build then fails.
            if (log.Length > 0)
                Debug.Log($"Applying Android project modifications: \n{log}");
            // Throwing here happens before any output file is written, so a conflicting set of
            // edits leaves the project folder untouched by this step.
            if (conflicts.Length > 0)
                throw new BuildFailedException($"Conflicts found while merging Android project files: \n{conflicts}");

            var launcherManifestOutputFile = projectPath.Combine(androidProjectFiles.LauncherManifestPath);
            var libraryManifestOutputFile = projectPath.Combine(androidProjectFiles.LibraryManifestPath);

            // these are guaranteed to exist, write out in any case
            launcherManifestOutputFile.WriteAllText(Unity.Android.Gradle.Manifest.AndroidManifestUtils.GetXmlString(launcherManifestFile));
            libraryManifestOutputFile.WriteAllText(Unity.Android.Gradle.Manifest.AndroidManifestUtils.GetXmlString(libraryManifestFile));

            // Each Gradle file is either serialized from its merged object or, when it had no
            // parsed form, copied verbatim from the artifacts folder with a fresh timestamp; the
            // remaining files follow the same pattern.
            if (launcherBuildGradleFile != null)
            {
                var launcherBuildGradleOutputFile = projectPath.Combine(androidProjectFiles.LauncherBuildGradlePath);
                launcherBuildGradleOutputFile.WriteAllText(launcherBuildGradleFile.ToString());
            }
            else
                CopyFileAndUpdateTime(launcherBuildGradlePath, projectPath.Combine(androidProjectFiles.LauncherBuildGradlePath));

            if (libraryBuildGradleFile != null)
            {
                var libraryBuildGradleOutputFile = projectPath.Combine(androidProjectFiles.LibraryBuildGradlePath);
                libraryBuildGradleOutputFile.WriteAllText(libraryBuildGradleFile.ToString());
            }
            else
                CopyFileAndUpdateTime(libraryBuildGradlePath, projectPath.Combine(androidProjectFiles.LibraryBuildGradlePath));

            if (projectLevelBuildGradleFile != null)
            {
                var projectLevelBuildGradleOutputFile = projectPath.Combine(androidProjectFiles.ProjectLevelBuildGradlePath);
                projectLevelBuildGradleOutputFile.WriteAllText(projectLevelBuildGradleFile.ToString());
            }
            else
            {
                projectLevelBuildGradlePath.Copy(projectPath.Combine(androidProjectFiles.ProjectLevelBuildGradlePath));
                CopyFileAndUpdateTime(projectLevelBuildGradlePath, projectPath.Combine(androidProjectFiles.ProjectLevelBuildGradlePath));
            }

            if (gradlePropertiesFile != null)
            {
                var gradlePropertiesOutputFile = projectPath.Combine(androidProjectFiles.GradlePropertiesPath);
                gradlePropertiesOutputFile.WriteAllText(gradlePropertiesFile.ToString());
            }
            else
                CopyFileAndUpdateTime(gradlePropertiesPath, projectPath.Combine(androidProjectFiles.GradlePropertiesPath));

            if (gradleSettingsFile != null)
            {
                var gradleSettingsOutputFile = projectPath.Combine(androidProjectFiles.GradleSettingsPath);
                gradleSettingsOutputFile.WriteAllText(gradleSettingsFile.ToString());
            }
            else
                CopyFileAndUpdateTime(gradleSettingsPath, projectPath.Combine(androidProjectFiles.GradleSettingsPath));

            // local.properties is loaded but never given to modifiers, so it is written back
            // exactly as parsed.
            if (localPropertiesFile != null)
            {
                var localPropertiesOutputFile = projectPath.Combine(androidProjectFiles.LocalPropertiesPath);
                localPropertiesOutputFile.WriteAllText(localPropertiesFile.ToString());
            }
            else
                CopyFileAndUpdateTime(localPropertiesPath, projectPath.Combine(androidProjectFiles.LocalPropertiesPath));

            // ProGuard files are never parsed or edited; they are copied only when present in the
            // artifacts folder.
            if (unityProguardPath.FileExists())
                CopyFileAndUpdateTime(unityProguardPath, projectPath.Combine(androidProjectFiles.UnityProguardPath));

            if (userProguardPath.FileExists())
                CopyFileAndUpdateTime(userProguardPath, projectPath.Combine(androidProjectFiles.UserProguardPath));

            // Keys are relative paths, so each library's build.gradle lands at the same relative
            // location under ProjectPath.
            foreach (var p in additionalLibrariesBuildGradlePaths)
            {
                if (additionalLibrariesBuildGradleFiles.TryGetValue(p.Key, out var mergedBuildGradleFile))
                {
                    var destination = projectPath.Combine(p.Key);
                    destination.WriteAllText(mergedBuildGradleFile.ToString());
                }
                else
                    CopyFileAndUpdateTime(p.Value, projectPath.Combine(p.Key));
            }

            // Every extra file registered from Setup must have received content; one left null
            // aborts the build with an exception naming that file.
            if (projectFiles.AdditionalManifestsDictionary != null)
            {
                foreach (var pair in projectFiles.AdditionalManifestsDictionary)
                {
                    if (pair.Value == null)
                        throw new Exception($"File {pair.Key} was declared in Setup but not set in OnModifyAndroidProjectFiles.");

                    // Extra files are placed relative to ProjectPath, the same root as the main
                    // outputs.
                    var path = new NPath(androidProjectFiles.ProjectPath).Combine(pair.Key);
                    path.WriteAllText(Unity.Android.Gradle.Manifest.AndroidManifestUtils.GetXmlString(pair.Value));
                }
            }

            if (projectFiles.AdditionalGradlePropertiesDictionary != null)
            {
                foreach (var pair in projectFiles.AdditionalGradlePropertiesDictionary)
                {
                    if (pair.Value == null)
                        throw new Exception($"File {pair.Key} was declared in Setup but not set in OnModifyAndroidProjectFiles.");

                    var path = new NPath(androidProjectFiles.ProjectPath).Combine(pair.Key);
                    path.WriteAllText(pair.Value.ToString());
                }
            }

            if (projectFiles.AdditionalGradleSettingsDictionary != null)
            {
                foreach (var pair in projectFiles.AdditionalGradleSettingsDictionary)
                {
                    if (pair.Value == null)
                        throw new Exception($"File {pair.Key} was declared in Setup but not set in OnModifyAndroidProjectFiles.");

                    var path = new NPath(androidProjectFiles.ProjectPath).Combine(pair.Key);
                    path.WriteAllText(pair.Value.ToString());
                }
            }

            if (projectFiles.AdditionalBuildGradleFilesDictionary != null)
            {
                foreach (var pair in projectFiles.AdditionalBuildGradleFilesDictionary)
                {
                    if (pair.Value == null)
                        throw new Exception($"File {pair.Key} was declared in Setup but not set in OnModifyAndroidProjectFiles.");

                    var path = new NPath(androidProjectFiles.ProjectPath).Combine(pair.Key);
                    path.WriteAllText(pair.Value.ToString());
                }
            }
        }

        /// <summary>
        /// Copies the file and then stamps the destination with the current UTC time, so its
        /// modification time reflects this write rather than whatever time the copy left on it.
        /// </summary>
        static void CopyFileAndUpdateTime(NPath source, NPath destination)
        {
            source.Copy(destination);
            destination.SetLastWriteTimeUtc(DateTime.UtcNow);
        }

        /// <summary>
        /// Turns each manifest merge entry into one line such as "Launcher Manifest:
        /// &lt;message&gt;"; a null list, meaning the file was not parsed, adds nothing.
        /// </summary>
        static void CollectManifestLogs(string fileName, IReadOnlyList<Unity.Android.Gradle.Manifest.MergeStateInfo> mergeLogs, System.Text.StringBuilder stringBuilder)
        {
            if (mergeLogs == null)
                return;

            foreach (var mergeLog in mergeLogs)
            {
                stringBuilder.AppendLine($"{fileName}: {mergeLog.GenerateLogMessage()}");
            }
        }

        /// <summary>
        /// Same formatting as CollectManifestLogs, but for the Gradle file merge entries.
        /// </summary>
        static void CollectGradleFileLogs(string fileName, IReadOnlyList<MergeStateInfo> mergeLogs, System.Text.StringBuilder stringBuilder)
        {
            if (mergeLogs == null)
                return;

            foreach (var mergeLog in mergeLogs)
            {
                stringBuilder.AppendLine($"{fileName}: {mergeLog.GenerateLogMessage()}");
            }
        }

        /// <summary>
        /// Creates one instance of each concrete subclass through its parameterless constructor,
        /// replacing any earlier list. It sorts them ordinally by type name and then by callback
        /// order, so a modifier with a lower callback order runs earlier.
        /// </summary>
        static void CollectProcessors()
        {
            buildModifyAndroidProjectFilesProcessors = new List<AndroidProjectFilesModifier>();

            foreach (var type in TypeCache.GetTypesDerivedFrom<AndroidProjectFilesModifier>())
            {
                if (type.IsAbstract || type.IsInterface)
                    continue;

                // Activator.CreateInstance throws for a type without a public parameterless
                // constructor, which stops collection.
                buildModifyAndroidProjectFilesProcessors.Add(Activator.CreateInstance(type) as AndroidProjectFilesModifier);
            }

            buildModifyAndroidProjectFilesProcessors.Sort((p1, p2) => String.Compare(p1.GetType().Name, p2.GetType().Name, StringComparison.Ordinal));
            buildModifyAndroidProjectFilesProcessors = buildModifyAndroidProjectFilesProcessors.OrderBy(p => p, Comparer<AndroidProjectFilesModifier>.Create(BuildPipelineInterfaces.CompareICallbackOrder)).ToList();
        }

        static Unity.Android.Gradle.Manifest.AndroidManifestFile LoadManifest(NPath path)
        {
            // Any read or parse failure propagates to the caller; there is no null result for a
            // missing manifest.
            var text = path.ReadAllText();
            return Unity.Android.Gradle.Manifest.AndroidManifestUtils.Parse(text);
        }

        /// <summary>
        /// Returns null both for a null path, meaning no metadata was listed, and for a file that
        /// does not exist, and callers treat null as "not parsed, copy verbatim".
        /// </summary>
        static T LoadGradleFile<T>(NPath path) where T : BaseGradleFile, new()
        {
            if (path == null || !path.FileExists())
                return null;

            var text = path.ReadAllText();

            return AndroidGradleFileUtils.DeserializeGradleFile<T>(text);
        }

        static NPath GetMetaDataPathIfExists(string path, string[] intermediateFiles, NPath gradleArtifacts)
        {
            // The match is an exact, case-sensitive string comparison, so the requested path must
            // use the same separators as the list; "app/build.gradle.xml" does not match
            // "app\build.gradle.xml".
            if (intermediateFiles.Contains(path))
                return gradleArtifacts.Combine(path);

            return null;
        }
    }
}
